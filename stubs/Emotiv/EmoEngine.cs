// Stand-in for the Emotiv headset SDK (a device that can't be had here): an engine with no
// headset on. Connecting and disconnecting succeed, no user is ever added and GetData has no data.
using System;
using System.Collections.Generic;

namespace Emotiv
{
    public class EmoEngine
    {
        public delegate void UserAddedEventHandler(object sender, EmoEngineEventArgs e);
        public delegate void AffectivEmoStateUpdatedEventHandler(object sender, EmoStateUpdatedEventArgs e);

        public event UserAddedEventHandler UserAdded;
        public event AffectivEmoStateUpdatedEventHandler AffectivEmoStateUpdated;

        public static EmoEngine Instance { get; } = new EmoEngine();

        public void Connect()
        {
        }

        public void Disconnect()
        {
        }

        /// <summary>
        /// No headset, so there is never a pending event to raise.
        /// </summary>
        public void ProcessEvents()
        {
        }

        public Dictionary<EdkDll.EE_DataChannel_t, double[]> GetData(uint userId)
        {
            return null;
        }

        public void DataAcquisitionEnable(uint userId, bool enable)
        {
        }

        public void EE_DataSetBufferSizeInSec(float bufferSizeInSec)
        {
        }
    }

    public class EmoEngineEventArgs : EventArgs
    {
        public uint userId;
    }

    public class EmoStateUpdatedEventArgs : EmoEngineEventArgs
    {
        public EmoState emoState;
    }

    public class EmoState
    {
        public float AffectivGetExcitementLongTermScore() { return 0; }
        public float AffectivGetExcitementShortTermScore() { return 0; }
        public float AffectivGetMeditationScore() { return 0; }
        public float AffectivGetFrustrationScore() { return 0; }
        public float AffectivGetEngagementBoredomScore() { return 0; }
        public float AffectivGetValenceScore() { return 0; }
    }

    public class EdkDll
    {
        public enum EE_DataChannel_t
        {
            RAW_CQ, AF3, F7, F3, FC5, T7, P7, O1, O2, P8, T8, FC6, F4, F8, AF4, GYROX, GYROY, TIMESTAMP
        }
    }
}
