// Stand-in for UnityEngine.Tilemaps (Unity engine): Tilemap (no tiles are drawn here)
namespace UnityEngine.Tilemaps
{
    public class Tilemap : Behaviour
    {
        public int refreshCount;

        // tiles redraw their art in Unity; the stand-in only counts the calls
        public void RefreshAllTiles() { refreshCount++; }
    }
}
