/*
 * Tells GAME_CONTROLLER's Controller to end the round when a collider tagged "main", the live
 * peon, enters this trigger.
 */
using UnityEngine;

public class EndTrigger : MonoBehaviour
{
    public GameObject GAME_CONTROLLER;
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    void OnTriggerEnter(Collider other){
        if(other.gameObject.tag == "main"){
            GAME_CONTROLLER.GetComponent<Controller>().SetEnd();
        }
    }
}
