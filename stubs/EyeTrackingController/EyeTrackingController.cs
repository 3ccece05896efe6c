// Stand-in for the eye tracker's EyeTrackingController (a device that can't be had here): a
// tracker that connects and sees no eyes. It keeps the callbacks it is given and sends no samples.
using System;

namespace EyeTrackingController
{
    public class EyeTrackingController
    {
        public struct EyeDataStruct
        {
            public double gazeX;
            public double gazeY;
            public double diam;
            public double eyePositionX;
            public double eyePositionY;
            public double eyePositionZ;
        }

        public struct SampleStruct
        {
            public EyeDataStruct leftEye;
            public EyeDataStruct rightEye;
        }

        public struct EventStruct
        {
            public char eye;
            public long startTime;
            public long endTime;
            public long duration;
            public double positionX;
            public double positionY;
        }

        private Delegate sampleCallback;
        private Delegate eventCallback;

        /// <summary>
        /// 1 is success.
        /// </summary>
        public int iV_Connect()
        {
            return 1;
        }

        public int iV_Disconnect()
        {
            return 1;
        }

        public void iV_SetSampleCallback(Delegate sampleCallback)
        {
            this.sampleCallback = sampleCallback;
        }

        public void iV_SetEventCallback(Delegate eventCallback)
        {
            this.eventCallback = eventCallback;
        }
    }
}
