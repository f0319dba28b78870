namespace SolviVia
{
    internal static class VersionInfo_ROV
    {
        /// <summary>
        /// True from firmware 2.4 on, so 3.0 returns true.
        /// </summary>
        public static bool Check_DeciDegreeYawPitchRoll( byte[] firmwareVersion )
        {
            if (firmwareVersion[0] > 2 || (firmwareVersion[0] == 2 && firmwareVersion[1] >= 4))
            {
                return true;
            }
            return false;
        }
    }
}
