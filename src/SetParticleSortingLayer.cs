using UnityEngine;

// Sets the particle sorting layer (use unity version 4.3 or newer where it is supported)
public class SetParticleSortingLayer : MonoBehaviour
{
   public string sortingLayerName;

   void Start()
   {
      // Applied once at Start; later changes to the field have no effect.
      particleSystem.renderer.sortingLayerName = sortingLayerName;
   }
}
