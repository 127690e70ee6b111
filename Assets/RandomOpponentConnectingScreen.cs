/*
 * Caches two labels of the connecting screen in static fields so other code can switch them to the
 * connected state; Start must run first.
 */
using UnityEngine;
using UnityEngine.UI;

public class RandomOpponentConnectingScreen : MonoBehaviour
{
	private static Text _connecting;
	private static Text _waiting;

	private void Start()
	{
		_connecting = transform.Find("Connecting/Blue/Image/Text").GetComponent<Text>();
		_waiting = transform.Find("Connecting/FindingOpponent").GetComponent<Text>();
	}

	public static void Connected()
	{
		_connecting.text = "Connected";
		_waiting.text = "Finding Opponent";
	}
}
