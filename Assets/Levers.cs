/*
 * A UNet NetworkBehaviour that looks up a MessagesDistributor on Start and sends no synchronized
 * state.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

public class Levers : NetworkBehaviour
{
    public Image indication;
    public MessagesDistributor messagesDistributor;

    public void DoLog()
    {
        print("KOG");
    }

    public void Start()
    {
        messagesDistributor = FindObjectOfType<MessagesDistributor>();
    }


    void UNetVersion()
    {

    }

    /// <summary>
    /// Returning false with nothing written reports no change, and OnDeserialize reads nothing to
    /// match, so the two must change together.
    /// </summary>
    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        return false;
    }
    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
    }


}
