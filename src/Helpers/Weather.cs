namespace MeldeVio.Helpers
{
    /// <summary>
    /// One forecast item of the overlay.
    /// </summary>
    public class Weather
    {
        /// <summary>
        /// Address of the weather icon.
        /// </summary>
        public string Image { get; set; }
        public string Temp { get; set; }
    }
}
