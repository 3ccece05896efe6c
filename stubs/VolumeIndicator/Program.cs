// Stand-in for the outside VolumeIndicator program, which the program starts once at start-up to
// show the volume on screen. It can't be had here: this one only lets the start go on, and exits.
namespace VolumeIndicator
{
    static class Program
    {
        static void Main()
        {
        }
    }
}
