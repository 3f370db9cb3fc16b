using UnityEngine;
using System.Collections;

public class Remover : MonoBehaviour {
	
	public GameObject splash;
	
	/// <summary>
	/// Anything entering the trigger is destroyed with a splash. The player also freezes the
	/// camera, hides the health bar and reloads the level after two seconds.
	/// </summary>
	void OnTriggerEnter2D(Collider2D col)
	{
		
		//When the player hits the trigger, he reloads the game
		if(col.gameObject.tag == "Player")
		{
			// The camera stops following before its target is destroyed.
			GameObject.FindGameObjectWithTag("MainCamera").GetComponent<FollowPlayer>().enabled = false;
			if(GameObject.FindGameObjectWithTag("HealthBar").activeSelf){
				GameObject.FindGameObjectWithTag("HealthBar").SetActive(false);
			}	
			Instantiate(splash, col.transform.position, transform.rotation);
			Destroy(col.gameObject);
			// The coroutine runs on this Remover, so it survives the player's destruction.
			StartCoroutine("ReloadGame");
		}
		else
		{
			Instantiate(splash, col.transform.position, transform.rotation);
			Destroy(col.gameObject);
		}
	}
	
	IEnumerator ReloadGame()
	{
		//Wait 2 seconds
		yield return new WaitForSeconds(2);
		//And we reload the level
		Application.LoadLevel(Application.loadedLevel);
	}
}
