namespace SolviVia
{
    internal static class VersionInfo_ROV
    {
        /// <summary>
        /// True only when major is at least 2 and minor at least 4, so 3.0 returns false.
        /// </summary>
        public static bool Check_DeciDegreeYawPitchRoll( byte[] firmwareVersion )
        {
            if (firmwareVersion[0] >= 2 && firmwareVersion[1] >= 4)
            {
                return true;
            }
            return false;
        }
    }
}
