namespace ContortHelper {
    public static class DepthUtilities {
        /// <summary>
        /// The depth number in <paramref name="text"/>, else <paramref name="defaultValue"/>.
        /// </summary>
        public static int Depth(string text, int defaultValue) => int.TryParse(text, out int depth) ? depth : defaultValue;
    }
}
