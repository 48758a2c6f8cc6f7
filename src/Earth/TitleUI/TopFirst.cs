/*
 * Opens the first title screen through the UI scene manager and returns that scene instance.
 */
namespace Earth.TitleUI {
    public static class TopFirst {
        public static euiTitleTopFirst Load() {
            return global::nguiMng.instance.StartMissingScene<euiTitleTopFirst>(-1);
        }
    }
}
