/*
 * Builds a command line for an external converter program from an EncoderInput, runs that program,
 * and reads its error stream to fill in media facts and report progress. Encoder.Encode creates an
 * FxVideoOptions, whose property setters write flags into one ordered name/value collection. Its
 * content-type setter applies a preset and replaces the caller's OutputContentType with a file
 * extension. EncodeProcess then starts the converter and returns at once, while a thread-pool loop
 * parses the header lines into the returned EncoderOutput and, after the stream-mapping line,
 * turns time= tokens into EncoderEvent progress. The process's exit raises a final Completed
 * event.
 */
using System;
using System.Text;
using System.Collections;
using System.IO;
using System.Threading;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Collections.Specialized;
using System.Globalization;
using DexterLib;

namespace FxVideoEncoder
{
    /// <summary>
    /// Each setter keeps the raw value and writes a flag into OptionsCollection. Set replaces an
    /// existing key's value in place, so a key keeps the position of its first write and the last
    /// write wins. GetOptions later joins the keys in that order.
    /// </summary>
    internal class FxVideoOptions
    {
        public int AudioBitRate
        {
            get
            {
                return AudioBitRate_p;
            }
            set
            {
                AudioBitRate_p = value;
                // A zero or negative rate leaves -ab unset. A preset applied later in the
                // constructor can still overwrite it, as the 3gp and several mp4-style presets do.
                if (value > 0)
                    OptionsCollection.Set("-ab", value.ToString());
            }
        }

        public int VideoBitRate
        {
            get
            {
                return VideoBitRate_p;
            }
            set
            {
                VideoBitRate_p = value;
                // Zero leaves -b unset. The mp4-style presets overwrite any value written here
                // with 1500, because the constructor applies the preset afterwards.
                if (value > 0)
                    OptionsCollection.Set("-b", value.ToString());
            }
        }

        public string SupplementaryArgs
        {
            get
            {
                return SupplementaryArgs_p;
            }
            set
            {
                SupplementaryArgs_p = value;
                // The whole string becomes a key with an empty value, so GetOptions emits it
                // verbatim followed by two spaces. A null value adds nothing.
                if (value != null)
                    OptionsCollection.Set(value, "");
            }
        }

        public Size Dimensions
        {
            get
            {
                return Dimensions_p;
            }
            set
            {
                Dimensions_p = value;
                // Both sides must be nonzero. For example, 320x240 gives -s 320x240, while
                // Size(0,0), the EncoderInput default, leaves -s unset.
                if (value.Width == 0 || value.Height == 0)
                    return;
                String sizeSetting = String.Format("{0}x{1}", value.Width, value.Height);
                OptionsCollection.Set("-s", sizeSetting);
            }
        }


        public int FramesPerSecond
        {
            get
            {
                return FramesPerSecond_p;
            }
            set
            {
                FramesPerSecond_p = value;
                // Zero leaves -r unset. Several presets assign 29 through this setter, which
                // overwrites a caller's rate.
                if (value > 0)
                {
                    OptionsCollection.Set("-r", value.ToString());
                }
            }
        }


        public TimeSpan Duration
        {
            get
            {
                return Duration_p;
            }
            set
            {
                Duration_p = value;
                // Seconds are written with the invariant culture, so 90.5 seconds stays "90.5"
                // rather than "90,5" under a comma-decimal locale.
                if (value.TotalSeconds > 0)
                    OptionsCollection.Set("-t", value.TotalSeconds.ToString(CultureInfo.InvariantCulture));
            }
        }

        public string InputFile
        {
            get
            {
                return InputFile_p;
            }
            set
            {
                InputFile_p = value;
                // The path is wrapped in double quotes so that spaces survive the joined argument
                // string. A null value throws on ToString. Because this is the first key the
                // constructor sets, -i leads the command line.
                OptionsCollection.Set("-i", string.Format("\"{0}\"", value.ToString()));
            }
        }

        public bool OverwriteExisting
        {
            get { return OverwriteExisting_p; }
            set
            {
                OverwriteExisting_p = value;
                // Only true adds -y. Setting false afterwards does not remove a flag that is
                // already present.
                if (value)
                {
                    OptionsCollection.Set("-y", "");
                }
            }
        }

        public string OutputFile
        {
            get { return OutputFile_p; }
            set
            {
                OutputFile_p = value;
                // The quoted path is stored as a key with an empty value, so it appears as a bare
                // argument. EncodeProcess sets it after construction, which makes it the last key
                // and therefore the final argument.
                OptionsCollection.Set(string.Format("\"{0}\"", value.ToString()), "");
            }
        }

        public string OutputExtension
        {
            get { return OutputExtension_p; }
            set
            {
                OutputExtension_p = value;
            }
        }

        public string OutputContentType
        {
            get
            {
                return OutputContentType_p;
            }
            set
            {
                OutputContentType_p = value;
                // A null content type throws here. Matching is case-insensitive through ToLower.
                // Each case writes codec, rate and format flags and picks OutputExtension. Because
                // the constructor calls this setter last, its values overwrite same-named flags
                // set earlier: for example, a VideoBitRate of 800 becomes -b 1500 under "mp4".
                switch (value.ToLower())
                {
                    case "mpeg-1":
                        // Assigning through the property rather than the field also writes -r 29
                        // into the collection.
                        FramesPerSecond = 29;
                        OutputExtension = "mpg";
                        OptionsCollection.Set("-ar", "44100");
                        OptionsCollection.Set("-vcodec", "mpeg1video");
                        OptionsCollection.Set("-acodec", "mp2");
                        break;

                    case "mpeg-2":
                        FramesPerSecond = 29;
                        OptionsCollection.Set("-vcodec", "mpeg2video");
                        OptionsCollection.Set("-acodec", "libmp3lame");
                        OptionsCollection.Set("-ar", "44100");
                        OutputExtension = "mpg";
                        break;

                    case "mpeg-4":
                        FramesPerSecond = 29;
                        OptionsCollection.Set("-ar", "44100");
                        OptionsCollection.Set("-vcodec", "mpeg4");
                        OptionsCollection.Set("-acodec", "libfaac");
                        OutputExtension = "mp4";
                        break;

                    case "divx":
                        FramesPerSecond = 29;
                        OptionsCollection.Set("-ar", "44100");
                        OptionsCollection.Set("-vcodec", "mpeg4");
                        OptionsCollection.Set("-vtag", "DIVX");
                        OutputExtension = "avi";
                        break;

                    case "xvid":
                        FramesPerSecond = 29;
                        OptionsCollection.Set("-ar", "44100");
                        OptionsCollection.Set("-vcodec", "libxvid");
                        OutputExtension = "avi";
                        break;

                    case "mp4":
                        OptionsCollection.Set("-f", "mp4");
                        OptionsCollection.Set("-acodec", "aac");
                        OptionsCollection.Set("-vcodec", "mpeg4");
                        OptionsCollection.Set("-maxrate", "2000");
                        OptionsCollection.Set("-b", "1500");
                        OptionsCollection.Set("-qmin", "3");
                        OptionsCollection.Set("-qmax", "5");
                        OptionsCollection.Set("-bufsize", "4096");
                        OptionsCollection.Set("-g", "300");
                        OutputExtension = "mp4";
                        break;

                    case "3gp":
                        // Channel count and sample rate come from the shared EncoderConstants
                        // values rather than literals.
                        OptionsCollection.Set("-ac", EncoderConstants.AudioChannel);
                        OptionsCollection.Set("-acodec", "amr_nb");
                        OptionsCollection.Set("-vcodec", "h263");
                        OptionsCollection.Set("-ab", "64");
                        OptionsCollection.Set("-ar", EncoderConstants.AudioRate);
                        OutputExtension = "3gp";
                        break;


                    case "ipod-16:9":
                        OptionsCollection.Set("-f", "mp4");
                        OptionsCollection.Set("-acodec", "aac");
                        OptionsCollection.Set("-vcodec", "mpeg4");
                        OptionsCollection.Set("-maxrate", "2000");
                        OptionsCollection.Set("-b", "1500");
                        OptionsCollection.Set("-qmin", "3");
                        OptionsCollection.Set("-qmax", "5");
                        OptionsCollection.Set("-bufsize", "4096");
                        OptionsCollection.Set("-g", "300");
                        OptionsCollection.Set("-ar", "44100");
                        OptionsCollection.Set("-ab", "128");
                        OptionsCollection.Set("-aspect", "16:9");
                        OutputExtension = "mp4";
                        break;

                    case "ipod-4:3":
                        OptionsCollection.Set("-f", "mp4");
                        OptionsCollection.Set("-acodec", "aac");
                        OptionsCollection.Set("-vcodec", "mpeg4");
                        OptionsCollection.Set("-maxrate", "2000");
                        OptionsCollection.Set("-b", "1500");
                        OptionsCollection.Set("-qmin", "3");
                        OptionsCollection.Set("-qmax", "5");
                        OptionsCollection.Set("-bufsize", "4096");
                        OptionsCollection.Set("-g", "300");
                        OptionsCollection.Set("-ar", "44100");
                        OptionsCollection.Set("-ab", "128");
                        OptionsCollection.Set("-aspect", "4:3");
                        OutputExtension = "mp4";
                        break;

                    case "iphone mpeg-4":
                        OptionsCollection.Set("-f", "mp4");
                        OptionsCollection.Set("-acodec", "aac");
                        OptionsCollection.Set("-vcodec", "mpeg4");
                        OptionsCollection.Set("-maxrate", "2000");
                        OptionsCollection.Set("-b", "1500");
                        OptionsCollection.Set("-qmin", "3");
                        OptionsCollection.Set("-qmax", "5");
                        OptionsCollection.Set("-bufsize", "4096");
                        OptionsCollection.Set("-g", "300");
                        OptionsCollection.Set("-ar", "44100");
                        OptionsCollection.Set("-ab", "128");
                        OptionsCollection.Set("-ac", "2");
                        OptionsCollection.Set("-aspect", "4:3");
                        OutputExtension = "mp4";
                        break;

                    case "iphone mpeg-4 widescreen":
                        OptionsCollection.Set("-f", "mp4");
                        OptionsCollection.Set("-acodec", "aac");
                        OptionsCollection.Set("-vcodec", "mpeg4");
                        OptionsCollection.Set("-maxrate", "2000");
                        OptionsCollection.Set("-b", "1500");
                        OptionsCollection.Set("-qmin", "3");
                        OptionsCollection.Set("-qmax", "5");
                        OptionsCollection.Set("-bufsize", "4096");
                        OptionsCollection.Set("-g", "300");
                        OptionsCollection.Set("-ar", "44100");
                        OptionsCollection.Set("-ab", "128");
                        OptionsCollection.Set("-aspect", "16:9");
                        OutputExtension = "mp4";
                        break;

                    case "psp":
                        OptionsCollection.Set("-f", "psp");
                        OptionsCollection.Set("-acodec", "aac");
                        OptionsCollection.Set("-vcodec", "xvid");
                        OptionsCollection.Set("-maxrate", "2000");
                        OptionsCollection.Set("-b", "1500");
                        OptionsCollection.Set("-qmin", "3");
                        OptionsCollection.Set("-qmax", "5");
                        OptionsCollection.Set("-bufsize", "4096");
                        OptionsCollection.Set("-g", "300");
                        OptionsCollection.Set("-ar", "44100");
                        OptionsCollection.Set("-ab", "128");
                        OutputExtension = "psp";
                        break;

                    case "swf":
                        OptionsCollection.Set("-f", "swf");
                        OptionsCollection.Set("-acodec", "mp3");
                        OptionsCollection.Set("-maxrate", "2000");
                        OptionsCollection.Set("-b", "1500");
                        OptionsCollection.Set("-qmin", "3");
                        OptionsCollection.Set("-qmax", "5");
                        OptionsCollection.Set("-bufsize", "4096");
                        OptionsCollection.Set("-g", "300");
                        OptionsCollection.Set("-ar", "44100");
                        OptionsCollection.Set("-ab", "32");
                        OutputExtension = "swf";
                        break;

                    case "mp3":
                        OptionsCollection.Set("-f", "mp3");
                        OptionsCollection.Set("-acodec", "mp3");
                        // An empty-valued -vn key makes the output audio-only. The wma, wav, ogg
                        // and aac cases below set no -f or codec, so only their extension differs.
                        OptionsCollection.Set("-vn", "");
                        OutputExtension = "mp3";
                        break;

                    case "wma":
                        OptionsCollection.Set("-vn", "");
                        OutputExtension = "wma";
                        break;

                    case "wav":
                        OptionsCollection.Set("-vn", "");
                        OutputExtension = "wav";
                        break;

                    case "ogg":
                        OptionsCollection.Set("-vn", "");
                        OutputExtension = "ogg";
                        break;
                    
                    case "aac":
                        OptionsCollection.Set("-vn", "");
                        OutputExtension = "aac";
                        break;
                     
                    // An unknown type is used verbatim as the extension. For example, "flv" yields
                    // a .flv output together with -r 29 and -ar 44100.
                    default:
                        FramesPerSecond = 29;
                        OptionsCollection.Set("-ar", "44100");
                        OutputExtension = value;
                        break;
                }
            }
        }


        /// <summary>
        /// Order matters here: -i and -y are written first so they lead the command line, the
        /// numeric settings come next, and the content type comes last so its presets win.
        /// </summary>
        public FxVideoOptions(EncoderInput options)
        {
            OptionsCollection = new System.Collections.Specialized.NameValueCollection();
            InputFile = options.InputFilePath;
            OverwriteExisting = true;


            AudioBitRate = options.AudioBitRate;
            VideoBitRate = options.VideoBitRate;
            Dimensions = options.Dimensions;
            FramesPerSecond = options.FramesPerSecond;
            Duration = options.Duration;

            OutputContentType = options.OutputContentType;

            // Overwrites the caller's content type with the chosen extension, so "mpeg-1" becomes
            // "mpg". EncodeProcess reads this value right after construction to name the output
            // file.
            options.OutputContentType = OutputExtension;
        }

        /// <summary>
        /// Produces "key value " for each key in first-insertion order, for example -i "a.avi" -y
        /// -ab 128 . Keys with empty values end in two spaces, and an empty collection yields an
        /// empty string.
        /// </summary>
        public string GetOptions()
        {
            string result = string.Empty;
            if (OptionsCollection != null)
            {
                foreach (string key in OptionsCollection.AllKeys)
                {
                    result += string.Format("{0} {1} ", key, OptionsCollection[key]);
                }
            }
            return result;
        }

        #region Private field

        private Size Dimensions_p;
        private int FramesPerSecond_p;
        private TimeSpan Duration_p;
        private int AudioBitRate_p;
        private int VideoBitRate_p;

        private string OutputContentType_p;
        private int PassCount_p;
        private string InputFile_p;
        private bool OverwriteExisting_p;
        private string OutputFile_p;
        private string SupplementaryArgs_p;
        private string OutputExtension_p;

        /// <summary>
        /// The single store for every flag. Keys hold flags or bare arguments, and values hold
        /// their parameters, which may be empty.
        /// </summary>
        private System.Collections.Specialized.NameValueCollection OptionsCollection;

        #endregion
    }

    /// <summary>
    /// Shared literal settings. AudioRate and AudioChannel feed the 3gp preset in FxVideoOptions.
    /// </summary>
    internal class EncoderConstants
    {
        public const string FramePerSecond = "12";

        public const string WmvContentType = "video/wmv";
        public const string FlvContentType = "video/flv";
        public const string Gp3ContentType = "video/3gp";
        public const string Mp4ContentType = "video/mp4";
        public const string Mp3ContentType = "audio/mp3";
        public const string Mp2ContentType = "audio/mp2";
        public const string WmvVideoCodec = "wmv1";
        public const string FlvVideoCodec = "flv";
        public const string VideoCodec3gp = "h263";
        public const string AudioCodec3gp = "amr_nb";
        public const string Mp4AudioCodec = "aac";
        public const string Mp3AudioCodec = "mp3";
        public const string AudioRate = "8000";
        public const string AudioChannel = "1";

        public const string VideoCodec = "-vcodec";
        public const string AudioCodec = "-acodec";
    }

    /// <summary>Output from an encoding operation</summary>
    public class EncoderOutput
    {
        public EncoderOutput() { }

        /// <summary>
        /// A positive input area is scaled down through CalculateOutputSize. Otherwise the input
        /// dimensions are reset to empty and the requested Dimensions are copied to the output.
        /// </summary>
        public EncoderOutput(EncoderInput input, string outputFilePath)
        {
            InputMedia = new MediaInfo();
            InputMedia.Path = input.InputFilePath;

            OutputMedia = new MediaInfo();
            OutputMedia.Path = outputFilePath;

            if (InputMedia.Dimensions.Width * InputMedia.Dimensions.Height > 0)
            {
                OutputMedia.Dimensions = input.CalculateOutputSize(InputMedia.Dimensions);
            }
            else
            {
                InputMedia.Dimensions = Size.Empty;
                OutputMedia.Dimensions = new Size(input.Dimensions.Width, input.Dimensions.Height);
            }
        }

        /// <summary>Information about the original media</summary>
        public MediaInfo InputMedia;
        /// <summary>Information about the encoded media</summary>
        public MediaInfo OutputMedia;
        /// <summary>
        /// Receives the exception that stopped EncodeProcess during setup, just before that
        /// exception is rethrown.
        /// </summary>
        public Exception Ex;



        private static readonly Guid DimensionsFmtID = new Guid("6444048f-4c8b-11d1-8b70-080036b11a03");
        private static readonly Guid DurationFmtID = new Guid("64440490-4c8b-11d1-8b70-080036b11a03");
    }

    /// <summary>
    /// Offers file encoding functionality by invoking the external encoder process
    /// Handles invocation of the external encoder process, capturing of process' output during execution and reporting back as well as cancelling
    /// </summary>

    public class Encoder
    {
        /// <summary>
        /// Reentrancy counter for progress parsing. Only a thread that raises it from 0 to 1
        /// handles the current line.
        /// </summary>
        private int Monitoring;
        /// <summary>
        /// Result of the latest Encode call. The monitoring thread keeps writing durations, sizes
        /// and frame rates into it after Encode has returned, so callers see its fields fill in
        /// over time.
        /// </summary>
        private EncoderOutput CurrentEncoderOutput;
        /// <summary>
        /// The latest converter process; each encode replaces it.
        /// </summary>
        Process p;

        /// <summary>
        /// Id of the most recently started converter. p_Exited stamps it on the Completed event.
        /// </summary>
        int PID_p;
        public int PID
        {
            get { return PID_p; }
            set { PID_p = value; }
        }

        public Encoder()
        {
        }

        EncoderProgressEventHandler progressHandlers;
        /// <summary>
        /// The accessors are synchronized on the instance, so handlers added or removed from
        /// several threads are not lost.
        /// </summary>
        public event EncoderProgressEventHandler EncoderEvent
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { progressHandlers += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { progressHandlers -= value; }
        }

        bool eventhandled = false;


        /// <summary>Runs the encoder with the given input options</summary>
        /// <param name="options">Options applied for the encoded</param>
        /// <returns><see cref="EncoderOutput"/>Information about the encoded media</returns>
        public EncoderOutput Encode(EncoderInput options)
        {
            // Returns as soon as the converter has started, not when it finishes. Completion is
            // signalled through EncoderEvent with phase Completed.
            if (PreEncodeProcess(options))
                EncodeProcess(options);

            return CurrentEncoderOutput;
        }

        private bool PreEncodeProcess(EncoderInput options)
        {
            return true;
        }

        /// <summary>
        /// Shared by all Encoder instances. Each encode that gets this far appends its output path,
        /// so the list grows with every call.
        /// </summary>
        static public ArrayList OutputPaths = new ArrayList();

        private bool EncodeProcess(EncoderInput options)
        {
            // Must run before the output path is built, because the constructor replaces
            // options.OutputContentType with the extension used below.
            FxVideoOptions fxVideoOptions = new FxVideoOptions(options);
            string inputPath = options.InputFilePath;
            string myAssemblyLocation = System.Reflection.Assembly.GetEntryAssembly().Location;
            try
            {
                if (!Directory.Exists(options.WorkFolder))
                {
                    Directory.CreateDirectory(options.WorkFolder);
                }
                // The converter is the file Fxvideo.dll in the entry assembly's directory. It is
                // started as a process, and that directory is also its working directory.
                string fxVideoPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(myAssemblyLocation), "Fxvideo.dll");
                string newFileName = System.IO.Path.GetFileNameWithoutExtension(inputPath);
                // For example, input C:\v\clip.avi, WorkFolder C:\w and type mpeg-1 give
                // C:\w\clip.mpg.
                string outputPath = System.IO.Path.Combine(options.WorkFolder, newFileName + "." + options.OutputContentType);

                CurrentEncoderOutput = new EncoderOutput();
                // Each encode reads its own converter's header from the start.
                HeaderSection = -1;
                CurrentEncoderOutput.InputMedia = new MediaInfo();
                CurrentEncoderOutput.InputMedia.Path = inputPath;

                CurrentEncoderOutput.OutputMedia = new MediaInfo();
                CurrentEncoderOutput.OutputMedia.Path = outputPath;

                // A requested duration becomes the denominator for progress. If none is set,
                // SetInputMediaDuration fills it from the input header later.
                if (options.Duration.TotalSeconds > 0)
                    CurrentEncoderOutput.OutputMedia.Duration = options.Duration;

                // Set after construction so that the quoted output path is the final argument.
                fxVideoOptions.OutputFile = outputPath;
                OutputPaths.Add(outputPath);

                p = new Process();
                string myOptions = fxVideoOptions.GetOptions();
                p.StartInfo = new ProcessStartInfo(fxVideoPath, myOptions);
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.WorkingDirectory = Path.GetDirectoryName(fxVideoPath);
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.RedirectStandardError = true;

                // Required for Exited to fire, and Exited drives the Completed event.
                p.EnableRaisingEvents = true;
                p.Exited += new EventHandler(p_Exited);

                // The pid is recorded only after a successful start. The monitor receives the
                // process itself as its state.
                if (p.Start())
                {
                    PID = p.Id;
                    ThreadPool.QueueUserWorkItem(new WaitCallback(MonitorEncoder), p);
                }
            }
            catch (Exception ex)
            {
                // Setup failures are traced, recorded on the output when it exists, and rethrown
                // to the caller of Encode.
                Trace.WriteLine(ex);
                if (CurrentEncoderOutput != null)
                    CurrentEncoderOutput.Ex = ex;
                throw;
            }
            return true;
        }

        /// <summary>
        /// Header parse state: -1 before any section, 0 in the input block, 1 in the output block,
        /// and 2 after stream mapping, when parsing switches to progress.
        /// </summary>
        int HeaderSection = -1;
        /// <summary>
        /// Queues a second work item and returns. That item reads standard error line by line until
        /// the process has exited.
        /// </summary>
        private void MonitorEncoder(object state)
        {
            Process p = (Process)state;

            string line = "";
            ThreadPool.QueueUserWorkItem(delegate
            {
                try
                {
                    while (!p.HasExited)
                    {
                        try
                        {
                            // ReadLine blocks until a line arrives. A null at end of stream skips
                            // back to the exit check.
                            line = p.StandardError.ReadLine();
                            if (line == null)
                                continue;
                            // Header lines go to ParseForMediaInfo until it sees the
                            // stream-mapping line and sets 2. After that, no header fields change.
                            if (HeaderSection < 2)
                            {
                                ParseForMediaInfo(line);
                            }
                            else
                            {
                                // Progress needs a positive output duration, either requested or
                                // copied from the input header. Without one, every later line is
                                // ignored.
                                if (CurrentEncoderOutput.OutputMedia.Duration.TotalSeconds > 0)
                                {
                                    try
                                    {
                                        // If another thread sharing this Encoder is already
                                        // inside, this line is dropped rather than waited for. The
                                        // finally restores the count either way.
                                        if (1 == Interlocked.Increment(ref Monitoring))
                                        {
                                            if (line.Contains("time="))
                                            {

                                                // Splits on single spaces, so time=12.5 must be its
                                                // own token. A bare time= leaves an empty number,
                                                // which fails to parse.
                                                string[] tokens = line.Split(" ".ToCharArray());
                                                foreach (String token in tokens)
                                                {
                                                    if (token.Contains("time="))
                                                    {
                                                        try
                                                        {
                                                            // For example, time=12.5 with a 50 second duration
                                                            // gives 25 percent. A value that is not a plain
                                                            // number, such as 00:00:12.50, fails Parse and is
                                                            // skipped without an event.
                                                            double seconds = double.Parse(token.Substring("time=".Length), CultureInfo.InvariantCulture);
                                                            double percent = (seconds * 100) / CurrentEncoderOutput.OutputMedia.Duration.TotalSeconds;

                                                            EncoderProgressEventArgs args = new EncoderProgressEventArgs(percent, "Encoder in progress", EncoderProgressPhase.Encoding, p.Id);
                                                            FireProgressUpdated(args);
                                                        }
                                                        catch (Exception)
                                                        {
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    finally
                                    {
                                        Interlocked.Decrement(ref Monitoring);
                                    }

                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors outside the per-line handler, such as from HasExited, are traced and
                    // rethrown on the pool thread.
                    Trace.WriteLine(ex);
                    throw;
                }
            });
        }


        /// <summary>
        /// Invokes handlers synchronously on the calling thread. That is the monitoring thread for
        /// Encoding events and the thread raising Exited for Completed.
        /// </summary>
        protected void FireProgressUpdated(EncoderProgressEventArgs e)
        {
            if (progressHandlers != null)
                progressHandlers(this, e);
        }

        /// <summary>
        /// Reports 100 percent once the process exits. Nothing orders this against the monitoring
        /// thread, so it may run alongside a late Encoding event.
        /// </summary>
        private void p_Exited(object sender, EventArgs e)
        {
            EncoderProgressEventArgs args = new EncoderProgressEventArgs(100, "Encoder in progress", EncoderProgressPhase.Completed, PID_p);
            FireProgressUpdated(args);
        }
        private void SetInputMediaDuration(string linelc)
        {
            try
            {
                // A lowercased line such as duration: 00:00:13.14, start: ... yields 00:00:13,
                // which is 13 seconds; the fraction is dropped. A value like n/a gives a single
                // part and is skipped, and a line too short for 8 characters throws and is traced.
                string DurationTmp = linelc.Substring(linelc.IndexOf("duration: ") + "duration: ".Length, 8);
                string[] HourMinSec = DurationTmp.Split(':');
                if (HourMinSec.Length == 3)
                {
                    int Hour = int.Parse(HourMinSec[0]);
                    int Min = int.Parse(HourMinSec[1]);
                    int Sec = int.Parse(HourMinSec[2]);
                    CurrentEncoderOutput.InputMedia.Duration = new TimeSpan(Hour, Min, Sec);
                    // The input duration becomes the progress denominator only when the caller did
                    // not request one.
                    if (CurrentEncoderOutput.OutputMedia.Duration.TotalSeconds <= 0)
                    {
                        CurrentEncoderOutput.OutputMedia.Duration = CurrentEncoderOutput.InputMedia.Duration;
                    }
                }
            }
            catch (Exception Ex)
            {
                Trace.WriteLine(Ex);
            }
        }

        private void SetInputMediaDimensionsAndFps(string linelc)
        {
            try
            {
                // Segments are checked independently, and later matches overwrite earlier ones.
                // Because the try wraps the loop, one failed parse ends the whole line.
                string[] segments = linelc.Split(",".ToCharArray());
                foreach (String segment in segments)
                {
                    // The dot in the pattern matches any character, so 29.97 fps trims to 29.97,
                    // which Convert.ToInt32 rounds to 30. A whole-number rate such as 25 fps does
                    // not match at all.
                    if (new Regex(@"\d.\d+ fps").IsMatch(segment))
                    {
                        string[] ret = segment.Trim().Split(" ".ToCharArray());
                        if (ret != null && ret.Length > 0)
                        {
                            double fps = double.Parse(ret[0], CultureInfo.InvariantCulture);
                            CurrentEncoderOutput.InputMedia.FramesPerSecond = Convert.ToInt32(fps);
                        }
                        continue;
                    }

                    else if (new Regex(@"\dx\d").IsMatch(segment))
                    {
                        // Only the segment's first word is split, so "320x240 [sar 1:1 dar 4:3]"
                        // gives 320 and 240 and a stream id such as "[0x1]" is passed over.
                        string[] ret = segment.Trim().Split(" ".ToCharArray())[0].Split("x".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                        // Anything other than exactly two parts is skipped. A non-numeric part
                        // throws and ends parsing of the line.
                        if (ret.Length == 2)
                        {
                            int width = int.Parse(ret[0]),
                                height = int.Parse(ret[1]);
                            CurrentEncoderOutput.InputMedia.Dimensions = new Size(width, height);
                            continue;
                        }
                    }

                }
            }
            catch (Exception Ex)
            {
                Trace.WriteLine(Ex);
            }
        }

        /// <summary>
        /// Parses the same way as SetInputMediaDimensionsAndFps but fills OutputMedia from the
        /// output block's video line. For example, 320x240 [par 1:1 dar 4:3] sets 320 by 240.
        /// </summary>
        private void SetOutputMediaDimensionsAndFps(string linelc)
        {
            try
            {
                string[] segments = linelc.Split(",".ToCharArray());
                foreach (String segment in segments)
                {
                    if (new Regex(@"\d.\d+ fps").IsMatch(segment))
                    {
                        string[] ret = segment.Trim().Split(" ".ToCharArray());
                        if (ret != null && ret.Length > 0)
                        {
                            double fps = double.Parse(ret[0], CultureInfo.InvariantCulture);
                            CurrentEncoderOutput.OutputMedia.FramesPerSecond = Convert.ToInt32(fps);
                        }
                        continue;
                    }

                    else if (new Regex(@"\dx\d").IsMatch(segment))
                    {
                        string[] ret = segment.Trim().Split(" ".ToCharArray())[0].Split("x".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                        if (ret.Length == 2)
                        {
                            int width = int.Parse(ret[0]),
                                height = int.Parse(ret[1]);
                            CurrentEncoderOutput.OutputMedia.Dimensions = new Size(width, height);
                            continue;
                        }
                    }

                }
            }
            catch (Exception Ex)
            {
                Trace.WriteLine(Ex);
            }
        }

        /// <summary>
        /// Works on a lowercased copy, so the markers match in any case. A marker line only
        /// switches section. Other lines are routed by the current section, and lines seen at -1,
        /// before the first marker, fall through the switch unused.
        /// </summary>
        private void ParseForMediaInfo(string line)
        {
            string linelc = line.ToLower();
            if (linelc.StartsWith("input"))
                HeaderSection = 0;//Start Input
            else if (linelc.StartsWith("output"))
                HeaderSection = 1;//Start Output
            else if (linelc.StartsWith("stream mapping"))
                HeaderSection = 2;//Start Media Reading
            else
            {
                switch (HeaderSection)
                {
                    case 0:
                        if (linelc.Contains("duration"))
                        {
                            //Duration: 00:00:13.14, start: 0.000000, bitrate: 948 kb/s
                            SetInputMediaDuration(linelc);
                        }

                        else if (linelc.Contains("video"))
                        {
                            //Stream #0.0[0x1](und): Video: mpeg4 (Simple Profile), yuv420p, 320x240 [PAR 1:1 DAR 4:3], 926 kb/s, 25 tbr, 25 tbn, 25 tbc
                            //Stream #0.0[0x1](und): Video: wmv3, yuv420p, 544x320, 29.97 tbr, 1k tbn, 1k tbc

                            SetInputMediaDimensionsAndFps(linelc);
                        }
                        else if (linelc.Contains("audio"))
                        {
                            //Stream #0.1: Audio: mp2, 44100 Hz, stereo, s16, 128 kb/s
                            //Stream #0.1(eng): Audio: ac3, 48000 Hz, 5.1, s16, 384 kb/s
                            //Stream #0.1[0x2](und): Audio: wmav2, 48000 Hz, 2 channels, s16, 256 kb/s
                        }
                        break;
                    case 1:
                        // Only video stream lines set output values. Audio lines in either section
                        // are matched, but nothing is read from them.
                        if (linelc.Contains("video"))
                        {
                            //Stream #0.0: Video: xvid, yuv420p, 320x240, q=2-31, 2000 kb/s, 75.00 tbn, 25.00 tbc
                            //Stream #0.0: Video: mpeg1video, yuv420p, 320x240 [PAR 1:1 DAR 4:3], q=2-31, 200 kb/s, 90k tbn, 29.97 tbc
                            SetOutputMediaDimensionsAndFps(linelc);
                        }
                        else if (linelc.Contains("audio"))
                        {
                            //Stream #0.1: Audio: mp2, 44100 Hz, stereo, s16, 128 kb/s
                            //Stream #0.1: Audio: ac3, 48000 Hz, 5.1, s16, 384 kb/s

                        }
                        break;
                }
            }
        }
    }

    /// <summary>Encoder input arguments</summary>
    public class EncoderInput
    {
        /// <summary>Path to the working folder</summary>
        public string WorkFolder;
        /// <summary>Path to the file to encode</summary>
        public string InputFilePath;

        /// <summary>The size of the resulting media</summary>
        public Size Dimensions = new Size(0, 0);
        /// <summary>Output frame rate in frames per second</summary>
        public Int32 FramesPerSecond;
        /// <summary>Resulting media duration</summary>
        public TimeSpan Duration;
        /// <summary>Audio bit rate used for encoding</summary>
        public Int32 AudioBitRate;
        /// <summary>Video bit rate used for encoding</summary>
        public Int32 VideoBitRate;
        /// <summary>Number of passes against the video.</summary>
        public Int32 PassCount = 2;

        /// <summary>Media profile for encoding</summary>
        public String OutputContentType;

        // Input media extened properties.
        public struct ColumnData
        {
            public Object Data;
        }

        public ColumnData[] InputMediaColumnDatas = null;

        /// <summary>Given the original size of the image, calculuate an output size for it such
        /// that file size is reduced but aspect ratio is maintained</summary>
        public Size CalculateOutputSize(Size originalSize)
        {
            // Starts from the original size, so media already within the requested bounds is
            // returned unchanged and never upscaled.
            Size returner = originalSize;

            //  If the size-reduction threshold is exceeded:
            if ((originalSize.Width > Dimensions.Width) || (originalSize.Height > Dimensions.Height))
            {
                //  Calculate both aspects
                double WidthRatio = (double)originalSize.Width / Dimensions.Width;
                // For example, original 640x480 with desired 320x320 gives ratios 2 and 1.5; the
                // larger yields zoom 0.5 and a result of 320x240. A zero desired side facing a
                // positive original side makes that ratio infinite, so the zoom is 0 and the
                // result is 0x0.
                double HeightRatio = (double)originalSize.Height / Dimensions.Height;

                //  The one that is the greater is used to calculate the thumbnail size
                double ZoomFactor = (WidthRatio > HeightRatio) ? 1 / WidthRatio : 1 / HeightRatio;

                //  Create the new thumbnail size
                returner = new Size(
                    (int)Math.Round(originalSize.Width   * ZoomFactor),
                    (int)Math.Round(originalSize.Height  * ZoomFactor));

                // throw in some sanity checking
                System.Diagnostics.Debug.Assert(returner.Width  <= Dimensions.Width);
                // Debug.Assert checks run only in builds with DEBUG defined.
                System.Diagnostics.Debug.Assert(returner.Height <= Dimensions.Height);
            }

            // Every call is traced, whether or not scaling happened.
            System.Diagnostics.Trace.WriteLine(string.Format(
                "CalculateOutputSize: desired={0} input={1} output={2}",
                Dimensions,
                originalSize,
                returner));

            return returner;
        }
    }

    /// <summary>Information about a media file</summary>
    public class MediaInfo
    {
        /// <summary>Full path to the media file</summary>
        public string Path;
        /// <summary>Duration of this media file</summary>
        public TimeSpan Duration;
        /// <summary>Dimensions of this media file</summary>
        public Size Dimensions;
        /// <summary>Frames per second for this media file</summary>
        public int FramesPerSecond;
        /// <summary>Returns the media duration from the given file</summary>
        public static TimeSpan GetMediaDuration(string mediaFilePath)
        {
            try
            {
                // DexterLib's MediaDetClass reports StreamLength, which is taken as seconds and
                // rounded by Convert.ToInt32, so 13.6 gives 14. Any failure, such as an unreadable
                // file, yields a zero duration.
                MediaDet media = new MediaDetClass();
                media.Filename = mediaFilePath;
                return new TimeSpan(0, 0, Convert.ToInt32(media.StreamLength));
            }
            catch (Exception)
            {
            }

            return new TimeSpan(0, 0, 0);
        }

        /// <summary>Indicate if this media refers to a thumbnail (eg image)</summary>
        public bool IsThumbnail;
    }

    /// <summary>
    /// Carries progress for EncoderEvent. Encoder sends Encoding with a percentage derived from
    /// time= tokens, and Completed with 100.
    /// </summary>
    public class EncoderProgressEventArgs : System.EventArgs
    {
        public double PercentComplete;

        public EncoderProgressPhase Phase;

        public string Message;

        public int ProcessId;


        public EncoderProgressEventArgs() { }
        /// <summary>
        /// Copy constructor that duplicates all four fields through the full constructor.
        /// </summary>
        public EncoderProgressEventArgs(EncoderProgressEventArgs that) : this(that.PercentComplete, that.Message, that.Phase, that.ProcessId) { }
        public EncoderProgressEventArgs(double percentComplete, string message, EncoderProgressPhase phase, int processid)
        {
            PercentComplete = percentComplete;
            Message = message;
            Phase = phase;
            ProcessId = processid;
        }
    }

    public delegate void EncoderProgressEventHandler(object sender, EncoderProgressEventArgs args);


    /// <summary>
    /// Encoder itself raises Encoding during parsing and Completed on exit. Scanning and
    /// AuxEncoding are not set by it.
    /// </summary>
    public enum EncoderProgressPhase
    {
        Scanning = 0,

        Encoding,

        AuxEncoding,

        Completed
    }
}
