using UnityEngine;

namespace PaperCraft
{
    /// <summary>Marks a unit as an outpost of a kind; only helicopters attack an air base.</summary>
    public class Outpost : MonoBehaviour
    {
        public enum outpostTypes {OUTPOST, AIR_BASE};
        public outpostTypes outpostType;
    }
}
