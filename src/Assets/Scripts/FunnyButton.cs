using UnityEngine;

public class FunnyButton : MonoBehaviour
{
    public SteamLobby steamLobby;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        if(Input.GetMouseButtonDown(0))
        {
            // Hosts only when this object is the first thing the click ray hits. Anything in front
            // of it blocks the click.
            if(Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition),out RaycastHit hit))
            {
                if(hit.transform.gameObject.Equals(this.gameObject))
                    steamLobby.HostLobby();
            }
        }
    }
}
