/*
 * Runs one conversion from the command line and prints each progress event, with its phase,
 * percent and process id, until the Completed phase arrives. The arguments are, in order, the
 * input file, the work folder and the output format.
 */
using System;
using System.Threading;
using FxVideoEncoder;

namespace FxVideoEncoderExample
{
    /// <summary>
    /// Converts one file: dotnet run -- &lt;input file&gt; &lt;output folder&gt; &lt;format&gt;
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            EncoderInput input = new EncoderInput();
            input.InputFilePath = args[0];
            input.WorkFolder = args[1];
            input.OutputContentType = args[2];

            // Set by the handler on the Completed phase. Main blocks on it after Encode, so it
            // prints the output and exits only once that event has been raised.
            ManualResetEvent completed = new ManualResetEvent(false);
            Encoder encoder = new Encoder();
            encoder.EncoderEvent += delegate(object sender, EncoderProgressEventArgs e)
            {
                Console.WriteLine("{0} {1:0}% (process {2})", e.Phase, e.PercentComplete, e.ProcessId);
                if (e.Phase == EncoderProgressPhase.Completed)
                    completed.Set();
            };
            EncoderOutput output = encoder.Encode(input);
            completed.WaitOne();

            Console.WriteLine("Output: " + output.OutputMedia.Path);
            Console.WriteLine("Input duration: " + output.InputMedia.Duration);
        }
    }
}
