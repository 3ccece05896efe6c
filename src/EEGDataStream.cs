/*
 * Connects to an Emotiv headset through the EmoEngine singleton, polls it on a background thread,
 * and hands each raw EEG sample and each snapshot of affective scores to callbacks the caller
 * supplies. Open subscribes to the engine's user-added and affective-update events, connects, and
 * starts the polling loop. The event handlers store the user id and the latest emotional state,
 * and the loop reads both. Raw samples get host-clock millisecond timestamps derived from their
 * headset timestamps, and two counters track consecutive passes without a user or without data.
 * Close disconnects, detaches the handlers and aborts the thread.
 */
using Emotiv;
using System;
using System.Collections.Generic;

namespace MotorSkill
{
    /// <summary>
    /// One headset sample: a host-time timestamp in milliseconds, the raw_cq value, fourteen
    /// electrode channels and two gyro axes, with the properties in the same order as the
    /// constructor's parameters.
    /// </summary>
    class EEGRawDataFrame
    {

        /*
        Represents the data packet that the EEG headset sends.
        */

        public long timestamp
        {
            get;
            set;
        }
        public double raw_cq
        {
            get;
            set;
        }
        public double af3
        {
            get;
            set;
        }
        public double f7
        {
            get;
            set;
        }
        public double f3
        {
            get;
            set;
        }
        public double fc5
        {
            get;
            set;
        }
        public double t7
        {
            get;
            set;
        }
        public double p7
        {
            get;
            set;
        }
        public double o1
        {
            get;
            set;
        }
        public double o2
        {
            get;
            set;
        }
        public double p8
        {
            get;
            set;
        }
        public double t8
        {
            get;
            set;
        }
        public double fc6
        {
            get;
            set;
        }
        public double f4
        {
            get;
            set;
        }
        public double f8
        {
            get;
            set;
        }
        public double af4
        {
            get;
            set;
        }
        public double gyrox
        {
            get;
            set;
        }
        public double gyroy
        {
            get;
            set;
        }

        public EEGRawDataFrame(long timestamp, double raw_cq, double af3, double f7, double f3, double fc5, double t7, double p7, double o1, double o2, double p8, double t8, double fc6, double f4, double f8, double af4, double gyrox, double gyroy)
        {
            this.timestamp = timestamp;
            this.raw_cq = raw_cq;
            this.af3 = af3;
            this.f7 = f7;
            this.f3 = f3;
            this.fc5 = fc5;
            this.t7 = t7;
            this.p7 = p7;
            this.o1 = o1;
            this.o2 = o2;
            this.p8 = p8;
            this.t8 = t8;
            this.fc6 = fc6;
            this.f4 = f4;
            this.f8 = f8;
            this.af4 = af4;
            this.gyrox = gyrox;
            this.gyroy = gyroy;
        }
    }

    /// <summary>
    /// One snapshot of the six affective scores, stamped with the host time in milliseconds at
    /// which the polling loop read it.
    /// </summary>
    class EEGEmoDataFrame
    {
        public long timestamp
        {
            get;
            set;
        }
        public double longTermExcitementScore
        {
            get;
            set;
        }
        public double shortTermExcitementScore
        {
            get;
            set;
        }
        public double meditationScore
        {
            get;
            set;
        }
        public double frustrationScore
        {
            get;
            set;
        }
        public double boredomScore
        {
            get;
            set;
        }
        public double valenceScore
        {
            get;
            set;
        }

        public EEGEmoDataFrame(long timestamp, double longTermExcitementScore, double shortTermExcitementScore, double meditationScore, double frustrationScore, double boredomScore, double valenceScore)
        {
            this.timestamp = timestamp;
            this.longTermExcitementScore = longTermExcitementScore;
            this.shortTermExcitementScore = shortTermExcitementScore;
            this.meditationScore = meditationScore;
            this.frustrationScore = frustrationScore;
            this.boredomScore = boredomScore;
            this.valenceScore = valenceScore;
        }
    }

    class EEGDataStream
    {

        /*
        Manages the EEG Headset connection (Opening, Starting, Closing...) and its data stream.
        Sends Raw/Emo data to callback functions.
        */

        private int EE_BUFF_SIZE = 1; // Value that defines the maximum time for buffering incoming data
        private int EE_SAMPLE_MS = 100; // Value that defines a pause in the reading thread (in milliseconds) Values: 50, 100, 200 and 400

        private Emotiv.EmoEngine engine; // Connect with the Emotiv Engine
        private Emotiv.EmoState es;
        /// <summary>
        /// Latest affective update, written by the event handler and read by the polling thread. It
        /// stays null until the first update arrives, so no emotion frames are sent before then.
        /// </summary>
        private Emotiv.EmoStateUpdatedEventArgs esu;
        private Action<EEGRawDataFrame> callbackRaw;
        private Action<EEGEmoDataFrame> callbackEmo;

        /// <summary>
        /// -1 means no user has been reported yet. Engine_UserAdded_Event replaces it with the
        /// engine's id, and the loop only fetches data once it is no longer -1.
        /// </summary>
        private int userID = -1;

        /// <summary>
        /// True between a successful Open and Close; it makes a second Open throw and makes Close
        /// do nothing when the stream is not open.
        /// </summary>
        private bool status = false;

        private System.Threading.Thread thread;

        /// <summary>
        /// Counts consecutive passes in which GetData returned null; any non-null packet resets it
        /// to 0.
        /// </summary>
        private int continousNullDataPacks_Counter = 0;
        /// <summary>
        /// Counts consecutive passes with no known user; it is reset on every pass where a user id
        /// is present.
        /// </summary>
        private int continousInvalidUser_Counter = 0;

        public EEGDataStream(Action<EEGRawDataFrame> callbackRaw, Action<EEGEmoDataFrame> callbackEmo)
        {
            this.callbackRaw = callbackRaw;
            this.callbackEmo = callbackEmo;
        }

        /// <summary>
        /// Grows by one per polling pass, roughly every 100 ms, for as long as no user id has been
        /// received, so callers can use it to detect a missing headset.
        /// </summary>
        public int GetContinousInvalidUserCounter()
        {
            return continousInvalidUser_Counter;
        }

        /// <summary>
        /// Grows by one per pass while a user is known but GetData returns null, so a value of 10
        /// means about a second without samples at the 100 ms pause.
        /// </summary>
        public int GetContinousNullDataPacksCounter()
        {
            return continousNullDataPacks_Counter;
        }

        /// <summary>
        /// Runs on the background thread until Close aborts it. Each pass processes engine events,
        /// forwards any buffered raw samples and the latest emotion state, then sleeps for
        /// EE_SAMPLE_MS.
        /// </summary>
        private void ThreadJob()
        {

            while (true)
            {
                // Done first in each pass so that any events the engine dispatches here can update
                // userID and esu before they are read below.
                engine.ProcessEvents();

                if (userID != -1) // if true -> there is a headset present -> we can get data from it.
                {
                    continousInvalidUser_Counter = 0;
                    //-------------------------------------
                    Dictionary<Emotiv.EdkDll.EE_DataChannel_t, double[]> data = engine.GetData((uint)userID);
                    //-------------------------------------
                    if (data != null)
                    {
                        continousNullDataPacks_Counter = 0;

                        // The number of samples in the TIMESTAMP channel; every other channel is
                        // read with the same index i, so all channels are taken to hold this many
                        // samples.
                        int _buffer = data[EdkDll.EE_DataChannel_t.TIMESTAMP].Length;
                        long _dt = AppConfig.getMsDateTime();
                        // Anchors the batch: the newest sample, at the last index, is paired with
                        // the current host time, and headset seconds are scaled by 1000 to
                        // milliseconds.
                        long timestamp_o = (long)(data[EdkDll.EE_DataChannel_t.TIMESTAMP][_buffer - 1] * 1000); // initial timestampO

                        for (int i = 0; i < _buffer; i++)
                        {

                            // Each sample is placed before now by its distance from the newest
                            // sample. With now = 5,000,000 ms, newest headset time 12.5 s and this
                            // sample at 12.25 s, the frame gets 5,000,000 - (12,500 - 12,250) =
                            // 4,999,750.
                            EEGRawDataFrame rawDataFrame = new EEGRawDataFrame(
                                _dt - (timestamp_o - (long)(data[EdkDll.EE_DataChannel_t.TIMESTAMP][i] * 1000)), // Timestamp (per frame) = timestampI - (timestampO - timestamp (per frame))
                                data[EdkDll.EE_DataChannel_t.RAW_CQ][i], // CQ
                                data[EdkDll.EE_DataChannel_t.AF3][i], // AF3
                                data[EdkDll.EE_DataChannel_t.F7][i], // F7
                                data[EdkDll.EE_DataChannel_t.F3][i], // F3
                                data[EdkDll.EE_DataChannel_t.FC5][i], // FC5
                                data[EdkDll.EE_DataChannel_t.T7][i], // T7
                                data[EdkDll.EE_DataChannel_t.P7][i], // P7
                                data[EdkDll.EE_DataChannel_t.O1][i], // O1
                                data[EdkDll.EE_DataChannel_t.O2][i], // O2
                                data[EdkDll.EE_DataChannel_t.P8][i], // P8
                                data[EdkDll.EE_DataChannel_t.T8][i], // T8
                                data[EdkDll.EE_DataChannel_t.FC6][i], // FC6
                                data[EdkDll.EE_DataChannel_t.F4][i], // F4
                                data[EdkDll.EE_DataChannel_t.F8][i], // F8
                                data[EdkDll.EE_DataChannel_t.AF4][i], // AF4
                                data[EdkDll.EE_DataChannel_t.GYROX][i], // GYROX
                                data[EdkDll.EE_DataChannel_t.GYROY][i] // GYROY
                                );

                            // Runs on the polling thread once per sample, so a slow callback holds
                            // up the whole loop.
                            callbackRaw.Invoke(rawDataFrame);
                        }
                    }
                    else
                    {
                        continousNullDataPacks_Counter++;
                    }
                    // esu is never cleared, so once an update has arrived the same state is read
                    // again and sent on every pass with a fresh timestamp, even if the engine
                    // raised no new update.
                    if (esu != null)
                    {
                        es = esu.emoState;
                        //DYNAMIC EMOTIONS
                        
                        EEGEmoDataFrame emoDataFrame = new EEGEmoDataFrame(
                            AppConfig.getMsDateTime(),
                            es.AffectivGetExcitementLongTermScore(),
                            es.AffectivGetExcitementShortTermScore(),
                            es.AffectivGetMeditationScore(),
                            es.AffectivGetFrustrationScore(),
                            es.AffectivGetEngagementBoredomScore(),
                            es.AffectivGetValenceScore());
                        // Called on the polling thread after that pass's raw samples have all been
                        // sent.
                        callbackEmo.Invoke(emoDataFrame);
                        
                    }
                }
                else
                {
                    continousInvalidUser_Counter++;
                }
                // A fixed pause between passes; samples gathered in the meantime are read together
                // on the next pass.
                System.Threading.Thread.Sleep(EE_SAMPLE_MS);
            }
        }

        /// <summary>
        /// Subscribes both handlers, connects, and starts the polling thread; status becomes true
        /// only if all of that succeeds. Any exception is written to the console, the handlers are
        /// detached, and EEGFailedToOpenException is thrown. Calling Open while already open throws
        /// EEGAlreadyOpenedException.
        /// </summary>
        public void Open()
        {
            if (!status)
            {
                try
                {
                    engine = EmoEngine.Instance;
                    engine.UserAdded += new EmoEngine.UserAddedEventHandler(Engine_UserAdded_Event);
                    engine.AffectivEmoStateUpdated += new EmoEngine.AffectivEmoStateUpdatedEventHandler(Engine_AffectivEmoUpdate_Event);

                    engine.Connect();

                    thread = new System.Threading.Thread(new System.Threading.ThreadStart(ThreadJob));
                    // A background thread does not keep the process alive if Close is never
                    // called.
                    thread.IsBackground = true;
                    thread.Start();
                }
                catch (Exception e)
                {
                    Console.WriteLine("EmoEngine not found. Maybe the headset is OFF?");
                    if (engine != null)
                    {
                        // Removing a newly created delegate for the same method on this instance
                        // detaches the one added above, because delegates with the same target and
                        // method compare equal.
                        engine.UserAdded -= new EmoEngine.UserAddedEventHandler(Engine_UserAdded_Event);
                        engine.AffectivEmoStateUpdated -= new EmoEngine.AffectivEmoStateUpdatedEventHandler(Engine_AffectivEmoUpdate_Event);
                    }
                    status = false;
                    throw new EEGFailedToOpenException();
                }
                status = true;
            }
            else
            {
                throw new EEGAlreadyOpenedException();
            }
        }
        
        /// <summary>
        /// Only the most recent user id is kept, so the last headset added is the one polled. Data
        /// acquisition is switched on for that id, and the engine buffer is sized to EE_BUFF_SIZE
        /// seconds, which is 1.
        /// </summary>
        private void Engine_UserAdded_Event(Object sender, EmoEngineEventArgs e)
        {
            userID = (int)e.userId;
            // Enable data aquisition for this user.
            engine.DataAcquisitionEnable((uint)userID, true);
            // Ask for up to 1 second of buffered data.
            engine.EE_DataSetBufferSizeInSec(EE_BUFF_SIZE);
        }

        /// <summary>
        /// Runs whenever the engine reports new affective scores; only the latest arguments are
        /// kept, for the polling thread to read.
        /// </summary>
        private void Engine_AffectivEmoUpdate_Event(object sender, EmoStateUpdatedEventArgs e)
        {
            esu = e;
        }

        /// <summary>
        /// Does nothing when not open. The engine is disconnected and its handlers detached before
        /// the polling thread is aborted.
        /// </summary>
        public void Close()
        {
            if (status)
            {
                engine.Disconnect();
                engine.UserAdded -= new EmoEngine.UserAddedEventHandler(Engine_UserAdded_Event);
                engine.AffectivEmoStateUpdated -= new EmoEngine.AffectivEmoStateUpdatedEventHandler(Engine_AffectivEmoUpdate_Event);
                status = false;
                thread.Abort();
            }
        }
    }

    /*
    EEG Exceptions
    */
    public class EEGFailedToOpenException : Exception
    {
        /// <summary>
        /// Thrown by Open after any failure while getting, connecting to or starting the engine;
        /// the underlying exception is not attached.
        /// </summary>
        public EEGFailedToOpenException()
        {
        }
    }

    public class EEGAlreadyOpenedException : Exception
    {
        /// <summary>
        /// Thrown by Open when status is already true.
        /// </summary>
        public EEGAlreadyOpenedException()
        {
        }
    }

    public class EEGFailedToCloseException : Exception
    {
        public EEGFailedToCloseException()
        {
        }
    }

    public class EEGAlreadyClosedException : Exception
    {
        public EEGAlreadyClosedException()
        {
        }
    }
}
