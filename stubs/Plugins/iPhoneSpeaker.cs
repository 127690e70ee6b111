// Stand-in for the iOS speaker plug-in: there is no iOS audio route to change here.
public static class iPhoneSpeaker
{
    public static void ForceToSpeaker()
    {
    }
}
