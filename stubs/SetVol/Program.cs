// Replacement for the outside SetVol program, which the program runs with "+20", "-20", "mute" or
// "unmute". It hands on to NAudio's Core Audio API: the default output device's master level goes
// up or down by the given percentage points, or it is muted or unmuted. Runs only on Windows.
using System;
using NAudio.CoreAudioApi;

namespace SetVol
{
    static class Program
    {
        static void Main(string[] args)
        {
            AudioEndpointVolume volume = new MMDeviceEnumerator().GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia).AudioEndpointVolume;
            string argument = args[0].Trim();
            if (argument == "mute")
            {
                volume.Mute = true;
            }
            else if (argument == "unmute")
            {
                volume.Mute = false;
            }
            else
            {
                float level = volume.MasterVolumeLevelScalar + int.Parse(argument) / 100f;
                volume.MasterVolumeLevelScalar = Math.Max(0f, Math.Min(1f, level));
            }
        }
    }
}
