/*
 * Reports a fixed set of desktop capabilities: every property is read-only and always returns
 * true, so nothing here depends on the machine, its devices or any settings.
 */
namespace PRIDALIN.WD
{
    class DesktopFeatures
    {
        public bool exposesWindowState
        {
            get
            {
                return true;
            }
        }

        public bool supportsAudioInput
        {
            get
            {
                return true;
            }
        }

        public bool supportsCustomSounds
        {
            get
            {
                return true;
            }
        }

        public bool supportsVideoInput
        {
            get
            {
                return true;
            }
        }
    }
}
