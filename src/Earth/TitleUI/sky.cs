/*
 * Starts the title sky scene through the scene manager and returns it.
 */
namespace Earth.TitleUI
{
    public static class Sky
    {
        public static euiTitleSky Load()
        {
            return nguiMng.instance.StartMissingScene<euiTitleSky>(-1);
        }
    }
}
