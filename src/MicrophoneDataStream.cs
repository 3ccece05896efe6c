/*
 * Records audio through NAudio's WaveIn and passes each captured buffer to a callback the caller
 * supplies, as a frame of bytes, offset and count. The constructor sets the format and attaches
 * the data and stop handlers; Open starts recording and Close stops it. When recording stops, the
 * stop handler disposes the recorder. testAvailability probes for a device beforehand, and
 * failures surface as MicrophoneFailedToOpenException.
 */
using NAudio.Wave;
using System;

namespace MotorSkill
{
    /// <summary>
    /// Holds the recorder's buffer rather than a copy; only count bytes starting at offset hold
    /// audio from that capture.
    /// </summary>
    class MicrophoneDataFrame
    {

        /*
        Represents the data packet sent from the microphone.
        */

        public byte[] data
        {
            get;
            set;
        }

        public int offset
        {
            get;
            set;
        }

        public int count
        {
            get;
            set;
        }

        public MicrophoneDataFrame(byte[] data, int offset, int count)
        {
            this.data = data;
            this.offset = offset;
            this.count = count;
        }
    }

    class MicrophoneDataStream
    {

        /*
        This class manages the microphone connection (Opening, Starting, Closing...) and its data stream.
        Sends data to a callback function.
        */

        private int sampleRate;
        private int channels;
        /// <summary>
        /// Set to null after recording stops, so an instance records only once: a later Open hits
        /// the null and reports MicrophoneFailedToOpenException.
        /// </summary>
        public WaveIn waveSource;
        private Action<MicrophoneDataFrame> callback;

        /// <summary>
        /// Opens, stops and disposes a throwaway recorder in the default format only to probe for a device.
        /// Any failure becomes MicrophoneFailedToOpenException.
        /// </summary>
        public static void testAvailability()
        {
            try
            {
                using (WaveIn waveSourceTest = new WaveIn())
                {
                    waveSourceTest.WaveFormat = new WaveFormat();
                    waveSourceTest.StartRecording();
                    waveSourceTest.StopRecording();
                }
            }
            catch (Exception e)
            {
                throw new MicrophoneFailedToOpenException();
            }
        }

        public MicrophoneDataStream(Action<MicrophoneDataFrame> callback, int sampleRate, int channels)
        {
            this.callback = callback;
            this.sampleRate = sampleRate;
            this.channels = channels;

            waveSource = new WaveIn();
            // NAudio's WaveFormat(rate, channels) is 16-bit PCM, so 16,000 Hz mono delivers 32,000
            // bytes per second to the callback.
            waveSource.WaveFormat = new WaveFormat(sampleRate, channels);
            waveSource.DataAvailable += new EventHandler<WaveInEventArgs>(waveSource_DataAvailable);
            waveSource.RecordingStopped += new EventHandler<StoppedEventArgs>(waveSource_RecordingStopped);
        }

        public void Open()
        {
            try
            {
                waveSource.StartRecording();
            }
            catch (Exception e)
            {
                throw new MicrophoneFailedToOpenException();
            }
        }

        /// <summary>
        /// Only asks the recorder to stop; disposal happens afterwards in
        /// waveSource_RecordingStopped.
        /// </summary>
        public void Close()
        {
            waveSource.StopRecording();

        }

        void waveSource_DataAvailable(object sender, WaveInEventArgs e)
        {
            // Offset is always 0, and count is BytesRecorded, which can be smaller than the
            // buffer's length.
            callback.Invoke(new MicrophoneDataFrame(e.Buffer, 0, e.BytesRecorded));
        }

        void waveSource_RecordingStopped(object sender, StoppedEventArgs e)
        {
            if (waveSource != null)
            {
                waveSource.Dispose();
                waveSource = null;
            }
        }
    }


    /*
    Microphone Exceptions
    */
    public class MicrophoneFailedToOpenException : Exception
    {
        public MicrophoneFailedToOpenException()
        {
        }
    }

    public class MicrophoneFailedToCloseException : Exception
    {
        public MicrophoneFailedToCloseException()
        {
        }
    }

}
