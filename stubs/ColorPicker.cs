// Stand-in for the ColorPicker asset: the code only holds a field of it.
public class ColorPicker : UnityEngine.MonoBehaviour { }
