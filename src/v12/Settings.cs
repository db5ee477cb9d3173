/*
 * Serializable settings that carry the Mamut connection details and set the import delay to 2000
 * ms by default.
 */
using System;

namespace Selletec.ErpLink.Mamut.v12
{
    [Serializable]
    public class Settings : SettingsBase
    {
        private const int DELAY_2_SEC = 2000;
        public ConnectionSettings Connection { get; set; }
        public Settings()
        {
            ImportDelayMs = DELAY_2_SEC;
        }
    }
}
