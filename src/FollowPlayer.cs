/*
 * Keeps this object at a fixed offset from the object tagged Player, which is found once in Awake
 * and tracked every frame.
 */
using UnityEngine;

public class FollowPlayer : MonoBehaviour {

    public Vector3 offset;
    Transform player;

    void Awake () {
        player = GameObject.FindGameObjectWithTag("Player").transform;    
    }

    // Update is called once per frame
    void Update () {
        transform.position = player.position + offset;
    }
}
