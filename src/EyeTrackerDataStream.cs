/*
 * Receives gaze samples and fixation events from an eye tracker through the EyeTrackingController
 * library and passes them to caller-supplied callbacks as frames stamped with host time in
 * milliseconds. The constructor creates the controller and binds two private callback methods.
 * Open registers those methods with the device before connecting, and Close disconnects.
 * testAvailability checks for a device with a separate, short-lived connection. Connect or
 * disconnect results other than 1 become the exception types defined at the end.
 */
using EyeTrackingController;
using static EyeTrackingController.EyeTrackingController;
using System;

namespace MotorSkill
{
    /// <summary>
    /// One binocular sample: gaze point, pupil diameter and 3D eye position for each eye, plus the
    /// host time at which the callback received it. The parameterless constructor leaves every
    /// value at zero.
    /// </summary>
    class EyeTrackerDataFrame
    {
        public long timestamp
        {
            get;
            set;
        }

        public double left_gaze_x { get; set; }

        public double left_gaze_y { get; set; }

        public double right_gaze_x { get; set; }

        public double right_gaze_y { get; set; }

        public double diam_left_eye { get; set; }

        public double diam_right_eye { get; set; }

        public double left_eyePosition_X { get; set; }

        public double left_eyePosition_Y { get; set; }

        public double left_eyePosition_Z { get; set; }

        public double right_eyePosition_X { get; set; }

        public double right_eyePosition_Y { get; set; }

        public double right_eyePosition_Z { get; set; }

        public EyeTrackerDataFrame() { }

        public EyeTrackerDataFrame(long timestamp, double left_gaze_x, double left_gaze_y, double right_gaze_x, double right_gaze_y, double diam_left_eye, double diam_right_eye, double left_eyePosition_X, double left_eyePosition_Y, double left_eyePosition_Z, double right_eyePosition_X, double right_eyePosition_Y, double right_eyePosition_Z)
        {
            this.timestamp = timestamp;
            this.left_gaze_x = left_gaze_x;
            this.left_gaze_y = left_gaze_y;
            this.right_gaze_x = right_gaze_x;
            this.right_gaze_y = right_gaze_y;
            this.diam_left_eye = diam_left_eye;
            this.diam_right_eye = diam_right_eye;
            this.left_eyePosition_X = left_eyePosition_X;
            this.left_eyePosition_Y = left_eyePosition_Y;
            this.left_eyePosition_Z = left_eyePosition_Z;
            this.right_eyePosition_X = right_eyePosition_X;
            this.right_eyePosition_Y = right_eyePosition_Y;
            this.right_eyePosition_Z = right_eyePosition_Z;
        }
    }

    /// <summary>
    /// One event for one eye. time_start, time_end, duration and the position come straight from
    /// the device, while timestamp is the host time from getMsDateTime.
    /// </summary>
    class EyeTrackerFixationDataFrame
    {
        public long timestamp { get; set; }

        public char eye { get; set; }

        public long time_start { get; set; }

        public long time_end { get; set; }

        public long duration { get; set; }

        public double Pos_X { get; set; }

        public double Pos_Y { get; set; }

        public EyeTrackerFixationDataFrame(long timestamp, char eye, long time_start, long time_end, long duration, double Pos_X, double Pos_Y)
        {
            this.timestamp = timestamp;
            this.eye = eye;
            this.time_start = time_start;
            this.time_end = time_end;
            this.duration = duration;
            this.Pos_X = Pos_X;
            this.Pos_Y = Pos_Y;
        }
    }

    class EyeTrackerDataStream
    {
        private Action<EyeTrackerDataFrame> callback;
        private Action<EyeTrackerFixationDataFrame> callbackFixation;

        private EyeTrackingController.EyeTrackingController ETDevice;

        // SAMPLE/EVENT CALLBACK
        private delegate void GetSampleCallback(SampleStruct sampleData);
        private delegate void GetEventCallback(EventStruct eventData);

        /// <summary>
        /// The delegates are kept in fields for the object's lifetime, so those handed to the
        /// controller stay referenced after Open returns.
        /// </summary>
        private GetSampleCallback m_SampleCallback;
        private GetEventCallback m_EventCallback;


        public EyeTrackerDataStream(Action<EyeTrackerDataFrame> callback, Action<EyeTrackerFixationDataFrame> callbackFixation)
        {
            this.callback = callback;
            this.callbackFixation = callbackFixation;
            ETDevice = new EyeTrackingController.EyeTrackingController();
            m_SampleCallback = GetSampleCallbackFunction;
            m_EventCallback = GetEventCallbackFunction;
        }

        /// <summary>
        /// Connects and then disconnects a throwaway controller to check that a device answers.
        /// Only a connect result of 1 counts as success, and the disconnect result is ignored.
        /// </summary>
        public static void testAvailability()
        {
            EyeTrackingController.EyeTrackingController ETDevice = new EyeTrackingController.EyeTrackingController();

            int iResult = ETDevice.iV_Connect();
            if (iResult != 1)
            {
                throw new EyeTrackerFailedToOpenException();
            }
            ETDevice.iV_Disconnect();
        }

        public void Open()
        {
            int iResult = 0;
            // Both callbacks are set before connecting, so they are already in place when the
            // connection is made.
            ETDevice.iV_SetSampleCallback(m_SampleCallback);
            ETDevice.iV_SetEventCallback(m_EventCallback);

            iResult = ETDevice.iV_Connect();

            if (iResult != 1)
            {
                throw new EyeTrackerFailedToOpenException();
            }
        }

        /// <summary>
        /// Copies both eyes' values field by field from the device sample; the frame's timestamp is
        /// the host time when the callback ran, not a device time.
        /// </summary>
        private void GetSampleCallbackFunction(SampleStruct sampleData)
        {
            double left_gaze_x = sampleData.leftEye.gazeX;
            double left_gaze_y = sampleData.leftEye.gazeY;
            double right_gaze_x = sampleData.rightEye.gazeX;
            double right_gaze_y = sampleData.rightEye.gazeY;
            double diam_left_eye = sampleData.leftEye.diam;
            double diam_right_eye = sampleData.rightEye.diam;
            double left_eyePosition_X = sampleData.leftEye.eyePositionX;
            double left_eyePosition_Y = sampleData.leftEye.eyePositionY;
            double left_eyePosition_Z = sampleData.leftEye.eyePositionZ;
            double right_eyePosition_X = sampleData.rightEye.eyePositionX;
            double right_eyePosition_Y = sampleData.rightEye.eyePositionY;
            double right_eyePosition_Z = sampleData.rightEye.eyePositionZ;

            EyeTrackerDataFrame eyeTrackingDataFrame = new EyeTrackerDataFrame(
                AppConfig.getMsDateTime(), left_gaze_x, left_gaze_y, right_gaze_x, right_gaze_y, diam_left_eye, diam_right_eye,
                left_eyePosition_X, left_eyePosition_Y, left_eyePosition_Z, right_eyePosition_X, right_eyePosition_Y, right_eyePosition_Z);
            callback.Invoke(eyeTrackingDataFrame);
        }

        /// <summary>
        /// Passes each event on as a fixation frame; eye is the device's one-character code,
        /// unchanged.
        /// </summary>
        private void GetEventCallbackFunction(EventStruct eventData)
        {
            char eye = eventData.eye;
            long time_start = eventData.startTime;
            long time_end = eventData.endTime;
            long duration = eventData.duration;
            double Pos_X = eventData.positionX;
            double Pos_Y = eventData.positionY;


            EyeTrackerFixationDataFrame eyeTrackerFixationDataFrame = new EyeTrackerFixationDataFrame(AppConfig.getMsDateTime(), eye, time_start, time_end, duration, Pos_X, Pos_Y);
            callbackFixation.Invoke(eyeTrackerFixationDataFrame);
        }


        /// <summary>
        /// Writes the controller's ToString to the console, then disconnects; a result other than 1
        /// throws EyeTrackerFailedToCloseException. The callbacks remain registered on the
        /// controller.
        /// </summary>
        public void Close()
        {
            int iResult = 0;

            Console.WriteLine(ETDevice.ToString());

            iResult = ETDevice.iV_Disconnect();

            if (iResult != 1)
            {
                throw new EyeTrackerFailedToCloseException();
            }
        }

    }

    /*
    Eye Tracker Exceptions
    */
    public class EyeTrackerFailedToOpenException : Exception
    {
        public EyeTrackerFailedToOpenException()
        {
        }
    }

    public class EyeTrackerFailedToCloseException : Exception
    {
        public EyeTrackerFailedToCloseException()
        {
        }
    }
}
