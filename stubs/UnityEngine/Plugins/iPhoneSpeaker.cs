// Stand-in for the iPhoneSpeaker plug-in (iOS: route audio to the loudspeaker while recording).
// A desktop has one output, so there is nothing to route.
public static class iPhoneSpeaker
{
    public static void ForceToSpeaker() { }
}
