// Stand-in for Xamarin.Essentials DeviceDisplay on this machine, written from the project's callers: the screen of
// the stand-in device is the console the host draws its text screen on, measured in characters.
using System;
using System.IO;

namespace Xamarin.Essentials
{
    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo
        {
            get
            {
                try
                {
                    return new DisplayInfo(Console.WindowWidth, Console.WindowHeight);
                }
                catch (IOException)
                {
                    return new DisplayInfo(0, 0);
                }
            }
        }
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; }

        public double Height { get; }
    }
}
