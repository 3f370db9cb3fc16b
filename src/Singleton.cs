/*
 * Lazily finds and caches the scene's component of type T, logging an error and returning null
 * when the scene has none.
 */
using UnityEngine;

public class Singleton<T> : MonoBehaviour where T : MonoBehaviour {

	protected static T instance;
	
	public static T Instance {
	     get {
			 if(instance == null) {
				 instance = GameObject.FindObjectOfType(typeof(T)) as T;
				 if(instance == null) {
					Debug.LogError ("An instance of " + typeof(T) + 
						" is needed in the scene, but there is none.");
				 }
			 }
             return instance;
         }
    }
}
