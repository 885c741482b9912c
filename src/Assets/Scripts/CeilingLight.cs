/*
 * Sets the renderer's realtime GI emissive colour: black when off, and EmissiveColor times
 * Intensity when on. IsOn records the state, and Start switches the light off, in the editor as
 * well.
 */
using UnityEngine;

namespace Assets.Scripts {
    [ExecuteInEditMode]
    public class CeilingLight : MonoBehaviour {
        public Color EmissiveColor;
        public float Intensity = 0.0f;

        private MeshRenderer meshRenderer;

        public bool IsOn;

        void Start() {
            meshRenderer = GetComponent<MeshRenderer>();
            TurnOff();
        }

        public void TurnOff() {
            DynamicGI.SetEmissive(meshRenderer, Color.black);
            IsOn = false;
            
        }

        public void TurnOn() {
            // At the default Intensity of 0 this product is black, so turning the light on shows
            // nothing until Intensity is raised.
            DynamicGI.SetEmissive(meshRenderer, EmissiveColor * Intensity);
            IsOn = true;
        }
    }
}
