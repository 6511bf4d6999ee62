namespace MeldeVio.Helpers
{
    public class Camera
    {
        public string Name { get; set; }
        /// <summary>
        /// Address of the camera's snapshot.
        /// </summary>
        public string Image { get; set; }
        /// <summary>
        /// Address of the camera's live stream; empty when it has none.
        /// </summary>
        public string Stream { get; set; }
    }
}
