// Stand-in for UnityEngine.Tilemaps (Unity engine): Tilemap (no tiles are drawn here)
namespace UnityEngine.Tilemaps
{
    public class Tilemap : Behaviour
    {
        // tiles redraw their art in Unity; the stand-in has none
        public void RefreshAllTiles() { }
    }
}
