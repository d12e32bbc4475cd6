// Stand-in for the Curved World shader controller: keeps the bend values, bends nothing.
using UnityEngine;

namespace VacuumShaders.CurvedWorld
{
    public class CurvedWorld_Controller : MonoBehaviour
    {
        public static CurvedWorld_Controller current;

        public bool bendEnabled;
        public float upDownSize, leftRightSize, upDownOffset, leftRightOffset;

        void Awake()
        {
            current = this;
        }

        public void EnableBend() => bendEnabled = true;
        public void DisableBend() => bendEnabled = false;
        public void SetUpDown(float size) => upDownSize = size;
        public void SetLeftRight(float size) => leftRightSize = size;
        public void SetUpDownOffset(float offset) => upDownOffset = offset;
        public void SetLeftRightOffset(float offset) => leftRightOffset = offset;
    }
}
