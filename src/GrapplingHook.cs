using Mirror;
using UnityEngine;
using UnityEngine.Animations.Rigging;

/// <summary>
/// F or GrappleButton clings to a nearby surface, which makes the body kinematic. The mouse or
/// FireButton fires a hook that pulls the player toward a surface or pulls a hit object toward the
/// hook.
/// </summary>
public class GrapplingHook : NetworkBehaviour
{
    public float maxDistance = 25f;
    public float basePullSpeed = 10f;
    public float maxPullSpeed = 30f;
    public float pullIncreaseRate = 5f;
    public float objectPullSpeed = 5f;
    public Camera playerCamera;
    public LayerMask grappleLayer;
    public Transform rope;
    public Transform hookPoint;
    public Transform clientPoint;
    private Vector3 grapplePoint;
    private bool isGrappling = false;
    private Rigidbody playerRb;
    private Rigidbody hookedObject;
    private bool isHookedObjectKinematic;
    public float mouseSensitivity = 2f;
    private float rotationX = 0f;
    private bool shouldStartGrapple = false;
    private bool shouldPull = false;
    private bool shouldStopGrapple = false;
    private float currentPullSpeed;
    public float upSpeed = 0.009f;
    public Vector3 normalRopeScale;
    public Transform clientRope;
    GameManager manager; // Reference to the player's GameManager component
    public GameObject grapInfo;
    public GameObject releaseInfo;
    public LayerMask grappleSurfaceLayer; // Layer mask for the grapple target objects
    public float grappleReadyDistance = 2f;
    private bool canGrapple;
    public float jumpForce = 10f;
    public GameObject gunVfx;
    
    public GameObject spawnPrefab;
    public TwoBoneIKConstraint leftHandRig;
    public FollowPos leftHandFPos;
    private GameObject spawnedAnchor;
    void Start()
    {
        manager = GetComponent<GameManager>();
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;

        playerRb = GetComponent<Rigidbody>();
    }

    void Update()
    {
        float distanceToGrapplePoint = Vector3.Distance(hookPoint.position, grapplePoint);
        canGrapple = CheckIfNearGrappleTarget();
        
        if (!IsLookingAtGrappleSurface() && !canGrapple)
        {
            canGrapple = false;
        }

        if (Input.GetKeyDown(KeyCode.F) || Input.GetButtonDown("GrappleButton"))
        {
            // Clinging needs a grapple surface within grappleReadyDistance and one straight ahead
            // within 3 units. While clinging, playerRb.isKinematic is true.
            if (!playerRb.isKinematic && canGrapple && IsLookingAtGrappleSurface())
            {
                manager.animationManager.anim.SetBool("isGrab",true);
                manager.animationManager.anim.Play("isGrab");
                manager.smoothLook.isGrap = true;
                playerRb.isKinematic = true;
                grapInfo.SetActive(false);
                Vector3 playerRot = transform.rotation.eulerAngles;
                // Only yaw is kept so the body hangs upright.
                transform.rotation = Quaternion.Euler(0f,playerRot.y,0f);
                
                // Raycast to find the grapple point
                RaycastHit hit;
                // The anchor is spawned only when this longer ray hits grappleLayer. Clinging
                // itself does not depend on it.
                if (Physics.Raycast(playerCamera.transform.position, playerCamera.transform.forward, out hit, maxDistance, grappleLayer))
                {
                    CmdSpawnObject(hit.point, hit.normal);
                   
                }
            }
            else if ( playerRb.isKinematic)
            {
                playerRb.isKinematic = false;
                manager.animationManager.anim.SetBool("isGrab",false);
                manager.smoothLook.isGrap = false;
                leftHandRig.weight = 0; 
            }
        }
        
        if (Input.GetKeyDown(KeyCode.Space) || Input.GetButtonDown("Jump"))
        {

            if (playerRb.isKinematic)
            {
                manager.animationManager.anim.SetBool("isGrab",false);
                leftHandRig.weight = 0; 
                manager.smoothLook.isGrap = false;
                // The body must stop being kinematic before AddForce, because forces on a
                // kinematic body have no effect.
                playerRb.isKinematic = false;

                playerRb.AddForce(Vector3.up * jumpForce, ForceMode.Impulse);
                StopGrapple();
            }
            else
            {
                manager.animationManager.anim.SetBool("isGrab",false);
                manager.smoothLook.isGrap = false;
                playerRb.isKinematic = false;
                leftHandRig.weight = 0; 
            }
        }
        
        if (canGrapple && !playerRb.isKinematic && IsLookingAtGrappleSurface())
        {
            grapInfo.SetActive(true);
        }
        else
        {
            grapInfo.SetActive(false);
        }
        
        releaseInfo.SetActive( playerRb.isKinematic);
        
        // Input is read every frame but acted on in FixedUpdate through flags, so a one-frame
        // press is not lost between physics steps.
        if (Input.GetMouseButtonDown(0) || Input.GetButtonDown("FireButton") ) // Left mouse button pressed
        {
            shouldStartGrapple = true;
        }

        if (Input.GetMouseButton(0) || Input.GetButton("FireButton")) // Left mouse button held
        {
            shouldPull = true;
        }
        else
        {
            shouldPull = false;
        }

        if (Input.GetMouseButtonUp(0) || Input.GetButtonUp("FireButton")) // Left mouse button released
        {
            shouldStopGrapple = true;
            gunVfx.SetActive(false);
        }
    }
    
    [Command]
    void CmdSpawnObject(Vector3 position, Vector3 normal)
    {
        if (spawnPrefab != null)
        {
            Quaternion rotation = Quaternion.LookRotation(normal);
            if (spawnedAnchor != null) NetworkServer.Destroy(spawnedAnchor);
            GameObject spawnedObject = Instantiate(spawnPrefab, position, rotation);
            NetworkServer.Spawn(spawnedObject); // Spawn the object on the server
            spawnedAnchor = spawnedObject;
            leftHandRig.weight = 1; 
            // The prefab needs a child at index 0 for the left hand to follow.
            leftHandFPos.pos = spawnedObject.transform.GetChild(0).transform;
            RpcSetHandPosition(spawnedObject); // Notify all clients about the spawned object
        }
    }

    [ClientRpc]
    void RpcSetHandPosition(GameObject spawnedObject)
    {
        if (spawnedObject != null)
        {
            leftHandRig.weight = 1; 
            leftHandFPos.pos = spawnedObject.transform.GetChild(0).transform;
        }
    }

    private bool CheckIfNearGrappleTarget() // Check if the player is near the grapple target
    {
        // Check for colliders within the distance of the player object
        Collider[] colliders = Physics.OverlapSphere(transform.position, grappleReadyDistance, grappleSurfaceLayer);
        return colliders.Length > 0; // Returns true if any objects are within the range, false otherwise
    }
    
    bool IsLookingAtGrappleSurface()
    {
        // Get the position and direction of the camera
        Vector3 cameraPosition = playerCamera.transform.position;
        Vector3 cameraDirection = playerCamera.transform.forward;

        // Cast a short ray from the camera position along its forward direction
        if (Physics.Raycast(cameraPosition, cameraDirection, out RaycastHit hit, 3f, grappleSurfaceLayer))
        {
            // A grapple surface was hit
            return true;
        }

        // If no grapple surface is hit, the player is not looking at it
        return false;
    }

    private void FixedUpdate()
    {
        
    
        // Apply movement physics
        if (shouldStartGrapple)
        {
            StartGrapple();
            shouldStartGrapple = false;
        }

        if (shouldPull)
        {
            // With the defaults (10 base, 5 per second, 0.02 s step), speed grows by 0.1 per step
            // and reaches 30 after 200 steps, about 4 s.
            currentPullSpeed = Mathf.Min(currentPullSpeed + pullIncreaseRate * Time.fixedDeltaTime, maxPullSpeed);
            Pull();
        }
        else
        {
            // Releasing the button resets the speed, so the next pull starts again at
            // basePullSpeed.
            currentPullSpeed = basePullSpeed;
            manager.fpc.isGrapling = false;
        }

        if (shouldStopGrapple)
        {
            StopGrapple();
            shouldStopGrapple = false;
            manager.animationManager.anim.SetBool("isPull",false);
            manager.smoothLook.look = false;
        }
    }

    void StartGrapple()
    {
        RaycastHit hit;
        if (Physics.Raycast(playerCamera.transform.position, playerCamera.transform.forward, out hit, maxDistance,
                grappleLayer))
        {
            grapplePoint = hit.point;
            isGrappling = true;
            hookedObject = hit.rigidbody;
            manager.animationManager.anim.SetBool("isPull",true);
            manager.smoothLook.look = true;

            // A kinematic object is moved directly. A surface (no rigidbody) or a dynamic body
            // also flags the controller as grappling.
            if (hookedObject != null && hookedObject.isKinematic)
            {
                isHookedObjectKinematic = true;
            }
            else
            {
                manager.fpc.isGrapling = true;    
                isHookedObjectKinematic = false;
            }

            currentPullSpeed = basePullSpeed;
            playerRb.isKinematic = false;

            UpdateRopeTransform();
        }
    }

    void Pull()
    {
        if (!isGrappling) return;

        // If the hooked object is not null, update the grapple point to match the object's position
        if (hookedObject != null)
        {
            // The rope follows the rigidbody's position, not the original hit point.
            grapplePoint = hookedObject.position;
        }

        UpdateRopeTransform(); // Update rope transform every frame when grappling

        Vector3 pullDirection = (grapplePoint - hookPoint.position).normalized;
        // At base speed the lift is 10 * 0.009 = 0.09. It is added to the unit direction and
        // renormalized, so the per-step velocity change stays equal to currentPullSpeed.
        Vector3 upwardPullDirection = Vector3.up * (currentPullSpeed * upSpeed);

        if (hookedObject != null)
        {
            // Grappling an object
            if (isHookedObjectKinematic)
            {
                // If the object is kinematic, directly move it towards the hook
                hookedObject.position = Vector3.MoveTowards(hookedObject.position, hookPoint.position,
                    objectPullSpeed * Time.deltaTime);
            }
            else
            {
                NetworkIdentity networkObject = hookedObject.GetComponent<NetworkIdentity>();
                if (networkObject != null)
                {
                    // If the object is a network object, apply force on the server
                    if (isServer)
                    {
                        // -pullDirection points from the object back toward the hook, with half a
                        // unit of lift added.
                        ApplyForceOnServer(networkObject.netId, -pullDirection + Vector3.up*0.5f, objectPullSpeed);
                    }
                    else
                    {
                        CmdApplyForce(networkObject.netId, -pullDirection + Vector3.up*0.5f, objectPullSpeed);
                    }
                }
            }
        }
        else
        {
            // Grappling a surface, pull the player
            playerRb.AddForce((pullDirection + upwardPullDirection).normalized * currentPullSpeed, ForceMode.VelocityChange);
        }
    }

    [Server]
    void ApplyForceOnServer(uint objectNetId, Vector3 force, float pullSpeed)
    {
        // The server applies the velocity change, then repeats it on clients through the RPC.
        if (NetworkServer.spawned.TryGetValue(objectNetId, out NetworkIdentity netIdentity) && netIdentity != null)
        {
            Rigidbody component = netIdentity.GetComponent<Rigidbody>();
            if (component != null)
            {      
                component.AddForce(force * pullSpeed, ForceMode.VelocityChange);
                RpcApplyForce(objectNetId, force, pullSpeed);
            }
        }
    }

    [Command]
    void CmdApplyForce(uint objectNetId, Vector3 force, float pullSpeed)
    {
        if (!NetworkServer.spawned.TryGetValue(objectNetId, out NetworkIdentity netIdentity) || netIdentity == null)
        {
            return;
        }

        // Only objects within grappling range of this player can be pulled
        if (Vector3.Distance(transform.position, netIdentity.transform.position) > maxDistance)
        {
            return;
        }

        // The pull direction is a unit vector plus Vector3.up * 0.5f, so its length never exceeds 1.5
        Vector3 clampedForce = Vector3.ClampMagnitude(force, 1.5f);
        // The change per call is capped at 1.5 * objectPullSpeed, which is 7.5 with the default 5.
        float clampedSpeed = Mathf.Clamp(pullSpeed, 0f, objectPullSpeed);
        ApplyForceOnServer(objectNetId, clampedForce, clampedSpeed);
    }

    [ClientRpc]
    void RpcApplyForce(uint objectNetId, Vector3 force, float pullSpeed)
    {
        // A host already applied the force in ApplyForceOnServer, so applying it here would double
        // it.
        if (!isServer)
        {
            if (NetworkClient.spawned.TryGetValue(objectNetId, out NetworkIdentity netIdentity))
            {
                Rigidbody component = netIdentity.GetComponent<Rigidbody>();
                if (component != null)
                {
                    component.AddForce(force * pullSpeed, ForceMode.VelocityChange);
                }
            }
        }
    }

    /// <summary>
    /// This does not change isKinematic. Callers that release a cling clear it themselves.
    /// </summary>
    void StopGrapple()
    {
        isGrappling = false;
        hookedObject = null;
        currentPullSpeed = basePullSpeed;
        manager.animationManager.anim.SetBool("isGrab",false);
        leftHandRig.weight = 0; 
        manager.smoothLook.isGrap = false;

        // Hide the rope mesh
        if (rope != null)
        {
            rope.localScale = Vector3.zero; // Shrink the rope to remove it from view
        }
        
        if (clientRope != null)
        {
            clientRope.localScale = Vector3.zero; // Shrink the rope to remove it from view
        }
    }

    void UpdateRopeTransform()
    {
        // The gun effect turns on here even when rope references are missing. Only releasing the
        // fire input hides it.
        gunVfx.SetActive(true); 
        if (rope == null || hookPoint == null) return;

        // Calculate the midpoint position between the hook point and the grapple point
        Vector3 midpoint = (hookPoint.position + grapplePoint) / 2;

        // Set the rope's position to the calculated midpoint
        rope.position = midpoint;

        // Make the rope face the grapple point
        rope.LookAt(grapplePoint);

        // Scale the rope to match the distance between the hook and grapple point
        float distance = Vector3.Distance(hookPoint.position, grapplePoint);
        // With the rope centred between the two points and facing the grapple point, a Z scale
        // equal to the distance makes it span the gap. For example, points 12 apart give a
        // midpoint 6 from each end and a Z scale of 12.
        rope.localScale = new Vector3(normalRopeScale.x, normalRopeScale.y, distance); // Fixed scale for X and Y

        // Calculate the midpoint position between the client hook point and the grapple point
        if (clientRope == null || clientPoint == null) return;

        // The second rope starts at clientPoint. It is drawn only when both clientRope and
        // clientPoint are set.
        Vector3 clientPointMiddle = (clientPoint.position + grapplePoint) / 2;

        // Set the rope's position to the calculated midpoint using clientPoint
        clientRope.position = clientPointMiddle;

        // Make the rope face the grapple point
        clientRope.LookAt(grapplePoint);

        // Scale the rope to match the distance between the client hook point and the grapple point
        float distanceFromClientPoint = Vector3.Distance(clientPoint.position, grapplePoint);
        clientRope.localScale =
            new Vector3(normalRopeScale.x, normalRopeScale.y, distanceFromClientPoint); // Fixed scale for X and Y
    }
}
