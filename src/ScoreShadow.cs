using UnityEngine;

// Makes a score shadow under influence of other script (score script)
public class ScoreShadow : MonoBehaviour
{
   public GameObject guiCopy;

	void Awake()
	{
		// manual offset with scores
		Vector3 pos = new Vector3( guiCopy.transform.position.x,
		                  guiCopy.transform.position.y-0.005f,
		                  guiCopy.transform.position.z-1.0f);
		transform.position = pos;
	}

	void Update ()
	{
		// Copied every frame so the shadow follows every text change.
		guiText.text = guiCopy.guiText.text;
	}
}
