/*
 * Clicking this object toggles the local player's ready flag through the server command on its
 * nameplate.
 */
using UnityEngine;
using Mirror;

public class StartGameButton : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        if(Input.GetMouseButtonDown(0))
        {
            // Only the nearest hit counts, so any collider in front of the button blocks the
            // click.
            if(Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition),out RaycastHit hit))
            {
                if(hit.transform.gameObject.Equals(this.gameObject))
                {
                    PlayerInfoDisplay display = NetworkClient.localPlayer.gameObject.GetComponent<PlayerInfoDisplay>();
                    if( display != null)
                        display.ChangeReadyState(!display.ready);
                }
                    
            }
        }
    }
}
