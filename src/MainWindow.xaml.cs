/*
 * Builds the main window: loads the configuration, starts each input modality, then sets up the
 * tray icon, animation and feedback timers.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace MotorSkill
{
    public partial class MotorSkillApp: Window
    {
        public MotorSkillApp()
        {
			InitializeComponent();

            //1. Load xml config file
            loadConfigData();

            //2. Test and start input modalities
            testAndStartEyeGazeRecording();
            testAndStartVoiceRecording();
            testAndStartGestureRecording();
            // Shares the gesture status slot with the touch-screen start above, so its result
            // overwrites that flag.
            testAndStartGestureRemoteRecording();
            testAndStartEegRecording();
    
            //3. Initialize GUI components
            initializeCustomGUIComponents();
        }
    }
}
