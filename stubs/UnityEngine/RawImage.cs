// Stand-in for Unity UI's raw image: the texture it shows.
using UnityEngine;

namespace UnityEngine.UI;

public class RawImage : Component
{
    public Texture2D texture;
}
