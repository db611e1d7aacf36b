/*
 * Enables the wall marker, grappling hook and first-child camera only on the local player's object
 * when player1 is set; on every other object their state is left untouched.
 */
using Mirror;
using UnityEngine;

public class Activator: NetworkBehaviour
{
 
    public bool player1;
    public GrapplingHook grapplingHook;
    public Camera cam;
    public Rigidbody rb;
    public WallMarkerColor wallMarker;
    
    void Start()
    {
        grapplingHook = GetComponent<GrapplingHook>();
        // The camera must sit on the first child; GetChild(0) throws when the transform has no
        // children.
        cam = transform.GetChild(0).GetComponent<Camera>();
        rb = GetComponent<Rigidbody>();
        wallMarker = GetComponent<WallMarkerColor>();
        if (player1)
        {
            if (isLocalPlayer)
            {
                wallMarker.enabled = true;
                grapplingHook.enabled = true;
                cam.gameObject.SetActive(true);
            }
        }
        
    }

    public override void OnStartClient()
    {
        base.OnStartClient();
    }
 
  
    void Update()
    {
     
    }
    
}
