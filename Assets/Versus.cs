/*
 * Holds the avatar, name and score UI references that FinalFightMenu fills in.
 */
using FaceTrackerExample;
using UnityEngine;
using UnityEngine.UI;

public class Versus : MonoBehaviour
{
    public Image me;
    public Image opponent;
    public Text myName;
    public Text opponentsName;
    public Text myPoints;
    public Text opponentsPoints;
}
