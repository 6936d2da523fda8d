// Stand-in for TransformLib, the maker's library (not served by any registry): only the member
// FlipController calls.
namespace TransformLib.LibToastLauncher
{
    public static class SessionFinder
    {
        /// <summary>
        /// The interactive session of the stand-in Windows host, its console session.
        /// </summary>
        public static uint GetLocalInteractiveSession()
        {
            return StaticTools.ApplicationLoader.WTSGetActiveConsoleSessionId();
        }
    }
}
