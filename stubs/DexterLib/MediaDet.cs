// Stand-in for the DirectShow editing COM library's media detector (DexterLib.MediaDet), which
// can't be had here. It keeps only the members that the encoder library calls and measures the
// file with Debian's ffprobe.
using System;
using System.Diagnostics;
using System.Globalization;

namespace DexterLib
{
    /// <summary>Media detector: the file to read and the length of its stream.</summary>
    public interface MediaDet
    {
        string Filename { get; set; }

        /// <summary>Length of the stream in seconds.</summary>
        double StreamLength { get; }
    }

    /// <summary>Reads the container's duration with ffprobe. A file it can't read throws.</summary>
    public class MediaDetClass : MediaDet
    {
        private string Filename_p;

        public string Filename
        {
            get { return Filename_p; }
            set { Filename_p = value; }
        }

        public double StreamLength
        {
            get
            {
                ProcessStartInfo info = new ProcessStartInfo("ffprobe",
                    "-v error -show_entries format=duration -of default=noprint_wrappers=1:nokey=1 \"" + Filename_p + "\"");
                info.UseShellExecute = false;
                info.RedirectStandardOutput = true;
                info.RedirectStandardError = true;
                using (Process p = Process.Start(info))
                {
                    string output = p.StandardOutput.ReadToEnd();
                    p.StandardError.ReadToEnd();
                    p.WaitForExit();
                    if (p.ExitCode != 0)
                        throw new ArgumentException("The media file could not be read: " + Filename_p);
                    return double.Parse(output.Trim(), CultureInfo.InvariantCulture);
                }
            }
        }
    }
}
