/*
 * Tests the FxVideoEncoder library end to end against a real clip made with ffmpeg: conversion to
 * avi and to the mpeg-1 profile, progress events, cutting the output to a duration the caller sets
 * under a decimal-comma culture, the duration of a missing file, and output-size scaling.
 * ClipFixture builds the clip once for the test class and deletes its folder afterwards. Each
 * encode writes into its own GUID-named work folder under that folder, and Encode collects events
 * until the Completed phase.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Threading;
using FxVideoEncoder;
using Xunit;

namespace VideoConverter.Tests
{
    /// <summary>
    /// Makes a 30 second 320x240 clip with sound in a temp folder: long enough that the converter
    /// is still running when its first progress lines are read.
    /// </summary>
    public class ClipFixture : IDisposable
    {
        /// <summary>
        /// A GUID-named folder keeps separate runs apart; Dispose deletes it recursively together
        /// with every work folder inside it.
        /// </summary>
        public string Folder = Path.Combine(Path.GetTempPath(), "fxvideo-" + Guid.NewGuid().ToString("N"));
        public string Clip;

        public ClipFixture()
        {
            Directory.CreateDirectory(Folder);
            Clip = Path.Combine(Folder, "clip.mov");
            // Two lavfi sources, a 30 s 320x240 test pattern at 25 fps and a sine tone, are
            // combined; -shortest ends the file at the shorter stream and -y overwrites. ffmpeg
            // must be on the PATH.
            Process p = Process.Start("ffmpeg", "-v error -y -f lavfi -i testsrc=duration=30:size=320x240:rate=25 -f lavfi -i sine=duration=30 -shortest \"" + Clip + "\"");
            p.WaitForExit();
            // If the clip cannot be made, the fixture fails, and with it every test in the class.
            Assert.Equal(0, p.ExitCode);
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }
    }

    public class EncoderTests : IClassFixture<ClipFixture>
    {
        private readonly ClipFixture clip;

        public EncoderTests(ClipFixture clip)
        {
            this.clip = clip;
        }

        private EncoderInput Input(string format)
        {
            EncoderInput input = new EncoderInput();
            input.InputFilePath = clip.Clip;
            // A fresh folder for each call, so the two avi encodes in one test both write clip.avi
            // without colliding.
            input.WorkFolder = Path.Combine(clip.Folder, Guid.NewGuid().ToString("N"));
            input.OutputContentType = format;
            return input;
        }

        /// <summary>Encodes and returns every event raised up to and including Completed.</summary>
        private List<EncoderProgressEventArgs> Encode(Encoder encoder, EncoderInput input, out EncoderOutput output)
        {
            List<EncoderProgressEventArgs> events = new List<EncoderProgressEventArgs>();
            ManualResetEvent completed = new ManualResetEvent(false);
            // The handler stays subscribed to the encoder. When an encoder is reused, the earlier
            // handler's event is already set, so it records nothing more.
            encoder.EncoderEvent += delegate(object sender, EncoderProgressEventArgs e)
            {
                // Events may be raised on another thread while this thread copies the list.
                lock (events)
                {
                    // WaitOne(0) tests the event without blocking; once Completed is recorded,
                    // later events are ignored, so Completed is the last entry.
                    if (!completed.WaitOne(0))
                        events.Add(new EncoderProgressEventArgs(e));
                    if (e.Phase == EncoderProgressPhase.Completed)
                        completed.Set();
                }
            };
            output = encoder.Encode(input);
            // The 60 s bound makes a hung conversion fail the test instead of stalling the run.
            Assert.True(completed.WaitOne(TimeSpan.FromSeconds(60)), "no Completed event");
            lock (events)
            {
                return new List<EncoderProgressEventArgs>(events);
            }
        }

        [Fact]
        public void ConvertsToAviReportingProgressThenCompleted()
        {
            Encoder encoder = new Encoder();
            EncoderOutput output;
            List<EncoderProgressEventArgs> events = Encode(encoder, Input("avi"), out output);

            string expected = output.OutputMedia.Path;
            Assert.EndsWith("clip.avi", expected);
            Assert.True(new FileInfo(expected).Length > 0);
            // OutputPaths is static and shared by every encode in the run, so the test checks
            // membership rather than equality.
            Assert.Contains(expected, Encoder.OutputPaths.ToArray());

            EncoderProgressEventArgs last = events[events.Count - 1];
            Assert.Equal(EncoderProgressPhase.Completed, last.Phase);
            Assert.Equal(100, last.PercentComplete);
            Assert.Equal(encoder.PID, last.ProcessId);
            List<EncoderProgressEventArgs> encoding = events.FindAll(e => e.Phase == EncoderProgressPhase.Encoding);
            Assert.NotEmpty(encoding);
            // The range deliberately accepts percentages above 100, up to 110.
            Assert.All(encoding, e => Assert.InRange(e.PercentComplete, 0, 110));

            Assert.Equal(TimeSpan.FromSeconds(30), output.InputMedia.Duration);
            Assert.Equal(new Size(320, 240), output.InputMedia.Dimensions);
            Assert.Equal(new Size(320, 240), output.OutputMedia.Dimensions);

            // The same encoder reads the header of its next converter again.
            EncoderOutput second;
            // The same encoder is reused to check that the second input is measured again: 30 s,
            // not 0 s or a value left over from the first encode.
            Encode(encoder, Input("avi"), out second);
            Assert.Equal(TimeSpan.FromSeconds(30), second.InputMedia.Duration);
        }

        [Fact]
        public void ProfileWritesItsOwnExtension()
        {
            EncoderInput input = Input("mpeg-1");
            EncoderOutput output;
            Encode(new Encoder(), input, out output);

            // The profile name mpeg-1 is expected to be replaced on the input by the extension
            // mpg, which also names the output file.
            Assert.Equal("mpg", input.OutputContentType);
            Assert.Equal(Path.Combine(input.WorkFolder, "clip.mpg"), output.OutputMedia.Path);
            Assert.True(File.Exists(output.OutputMedia.Path));
        }

        [Fact]
        public void DurationSetByTheCallerCutsTheOutput()
        {
            EncoderInput input = Input("avi");
            input.Duration = TimeSpan.FromSeconds(2.4);
            EncoderOutput output;
            // A culture with a decimal comma must not change the converter's arguments.
            CultureInfo culture = CultureInfo.CurrentCulture;
            // de-DE formats 2.4 as "2,4", which would break a number written into the converter's
            // arguments with the current culture.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Encode(new Encoder(), input, out output);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }

            // Asking for 2.4 s is expected to read back as 2 s, and the source clip stays 30 s.
            Assert.Equal(TimeSpan.FromSeconds(2), MediaInfo.GetMediaDuration(output.OutputMedia.Path));
            Assert.Equal(TimeSpan.FromSeconds(30), MediaInfo.GetMediaDuration(clip.Clip));
        }

        [Fact]
        public void DurationOfAMissingFileIsZero()
        {
            // A missing file is expected to give zero rather than throw.
            Assert.Equal(TimeSpan.Zero, MediaInfo.GetMediaDuration(Path.Combine(clip.Folder, "missing.mov")));
        }

        [Fact]
        public void OutputSizeIsScaledDownKeepingAspect()
        {
            EncoderInput input = new EncoderInput();
            input.Dimensions = new Size(320, 240);

            // Fitting 1280x720 into 320x240 divides both sides by 4, giving 320x180 and keeping
            // 16:9. 160x120 already fits, so it comes back unchanged.
            Assert.Equal(new Size(320, 180), input.CalculateOutputSize(new Size(1280, 720)));
            Assert.Equal(new Size(160, 120), input.CalculateOutputSize(new Size(160, 120)));
        }
    }
}
