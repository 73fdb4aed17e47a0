/*
 * Moves the locally owned player by hand rather than with a physics body. Each frame it reads
 * input and builds a velocity from the camera-relative direction, gravity and jumping. It moves
 * the transform by that velocity, then pushes the transform out of nearby colliders with raycasts.
 * The grounded flag set by the collision step is read by the next frame's movement and jump logic,
 * so the order of steps in Update matters. Copies without authority drop this component after a
 * short delay.
 */
using Mirror;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

public class PlayerMovement : NetworkBehaviour
{
    [SerializeField] Camera cam;
    public static PlayerMovement inst;

    [Header("Speed")]
    [SerializeField] private float speed;
    [SerializeField] private Vector2 input;
    public Vector3 velocity;
    public float speedMagnitude = 0;
    [Header("Acceleration")]
    public float accel = 1;
    public float decel = 1;
    public float airAccel = 1;

    [Header("Gravity")]
    public float fallRate;
    public float maxFall;

    [Header("Jump")]
    public float jumpPower;
    public float LoonTime; //TIME BETWEEN GROUND AND TRIGGERING JUMP
    private float loonTimer; 
    public float JumpTime; //TIME BETWEEN PRESSING JUMP AND TRIGGERING IT
    private float jumpTimer;

    [Header("Collisions")]
    public float radius;
    public int numPoints;
    public float height;
    public float yHeightShift;
    public int numDivisions;

    [Header("Conditions")]
    [SerializeField] public bool grounded;

    private List<Ray> funnyGizmos = new List<Ray>();
    private async void Start() 
    { 
        await Task.Delay(100); 
        if(!hasAuthority) Destroy(this);
        else inst = this;
    }
    void Update()
    {
        if (!hasAuthority || GameState.GamePaused || PlayerDeath.dead) return;
        // Horizontal speed only: the velocity with its y part removed.
        speedMagnitude = (velocity - new Vector3(0, velocity.y, 0)).magnitude;
        GetInput();
        MovementLogic();
        Gravity();
        HandleJump();
        // Collisions run after the move so they correct this frame's new position.
        ApplyVelocity();
        HandleCollisions(); 
    }
    private void GetInput() //Method Called Every Frame
    {
        input = new Vector2(Input.GetAxis("Horizontal"), Input.GetAxis("Vertical"));
    }
    private void MovementLogic()
    {
        Vector3 camForward = Vector3.ProjectOnPlane(cam.transform.forward, Vector3.up);
        Vector3 camRight = Vector3.ProjectOnPlane(cam.transform.right, Vector3.up);
        // Camera vectors are flattened onto the ground plane so looking up or down neither slows
        // nor lifts movement. Normalizing keeps diagonal input from being faster.
        Vector3 direction = (camForward * input.y + camRight * input.x).normalized;

        velocity += direction * accel*speed * Time.deltaTime;
        // On the ground, horizontal velocity is pulled toward full speed in the input direction
        // while the vertical part is kept; with no input it eases toward zero. In the air only the
        // additive push above applies.
        if (grounded) velocity = Vector3.Lerp(velocity, direction * speed + new Vector3(0, velocity.y, 0), decel * Time.deltaTime);
    }
    private void Gravity()
    {
        // When the player is already falling faster than maxFall, velocity is left untouched;
        // otherwise gravity is added and the result is clamped at -maxFall.
        if (velocity.y < -maxFall) return;
        velocity.y -= fallRate * Time.deltaTime;
        velocity.y = Mathf.Max(velocity.y, -maxFall);
    }
    private void ApplyVelocity()
    {
        transform.position += velocity * Time.deltaTime;
    }
    private void HandleCollisions()
    {
        funnyGizmos.Clear();
        // Rings of horizontal rays are cast around the player. With 8 points the rays are 45
        // degrees apart, and with height 2 and 4 divisions the rings sit at yHeightShift, then
        // 0.5, 1.0 and 1.5 below it.
        float deg = (360f / numPoints); //Each Ray is shifted by som many degrees

        float h = yHeightShift; //Starting Height - dependant on # of divisions
        for (int j = 0; j < numDivisions; j++)
        {
            float degReduce = 0; //For every Iteration of the outer loop, shift all rays by degrees
            for (int i = 0; i < numPoints; i++)
            {
                //POINTS ALONG CIRCLE
                Vector3 dir = new Vector3(
                Mathf.Cos((degReduce - transform.localEulerAngles.y + 90) * Mathf.Deg2Rad),
                0,
                Mathf.Sin((degReduce - transform.localEulerAngles.y + 90) * Mathf.Deg2Rad)
                );

                // The ring angle subtracts the player's yaw, so the rays keep the same positions
                // relative to the player's facing.
                CollisionRay(dir, h);
                degReduce += deg;
            }
            h -= height/numDivisions;
        }

        //BOTTOM RAY TO RETURN ON TOP OF ANY SLOPES
        if (velocity.y < 0 && //If moving downward
            (
            Physics.Raycast(transform.position, Vector3.down, out RaycastHit raycastHit, transform.localScale.y / 2) ||
            Physics.Raycast(transform.position + new Vector3(-transform.localScale.x / 2, 0, -transform.localScale.z / 2), Vector3.down, out raycastHit, 1) || //Bottom Corners of Cube
            Physics.Raycast(transform.position + new Vector3( transform.localScale.x / 2, 0, -transform.localScale.z / 2), Vector3.down, out raycastHit, 1) ||
            Physics.Raycast(transform.position + new Vector3(-transform.localScale.x / 2, 0, transform.localScale.z / 2), Vector3.down, out raycastHit, 1) ||
            Physics.Raycast(transform.position + new Vector3(transform.localScale.x / 2, 0, transform.localScale.z / 2), Vector3.down, out raycastHit, 1)
            ))
        {
            // The || chain stops at the first ray that hits, so raycastHit holds that hit: first
            // the center ray, reaching half the scale's height, then the four corner rays of
            // length 1. A solid hit stops the fall and snaps the player 1 unit above the hit
            // point; a trigger hit leaves grounded unchanged. Staying grounded depends on gravity
            // making velocity.y negative again before this check each frame, and a jump's upward
            // velocity clears grounded.
            if(!raycastHit.collider.isTrigger)
            {
                grounded = true;
                velocity.y = 0;
                transform.position = new Vector3(transform.position.x, raycastHit.point.y + 1, transform.position.z);
            }
        }
        else grounded = false;

        //TOP RAY TO NULL INFINITE UPWARD VELOCITY
        if (Physics.Raycast(transform.position, Vector3.up, out RaycastHit raycastHitUp, 1) && velocity.y > 0)
        {
            // Moving upward into a solid ceiling within 1 unit stops the rise and places the
            // player 1 unit below the hit point.
            if (!raycastHitUp.collider.isTrigger)
            {
                velocity.y = 0;
                transform.position = new Vector3(transform.position.x, raycastHitUp.point.y - 1, transform.position.z);
            }
        }
    }
    void CollisionRay(Vector3 direction, float height)
    {
        Vector3 point = transform.position + new Vector3(0, height, 0);
        funnyGizmos.Add(new Ray(point, direction));
        if (Physics.Raycast(point, direction, out RaycastHit rayHit, radius))
            if (!rayHit.collider.isTrigger && rayHit.collider.gameObject != this.gameObject)
            {
                // Places the player so the hit point is exactly radius away along the ray, keeping
                // the current height. Hits on triggers or on this player's own object are ignored.
                Vector3 correction = rayHit.point - direction * radius;
                correction.y = transform.position.y;
                transform.position = correction;
            }
    }
    void HandleJump()
    {
        // loonTimer keeps a jump available for LoonTime after leaving the ground. jumpTimer
        // remembers a press made in the air for JumpTime, so landing within that time jumps. For
        // example, with JumpTime 0.2, pressing jump 0.1 s before landing still jumps on the
        // landing frame.
        loonTimer -= Time.deltaTime;
        jumpTimer -= Time.deltaTime;
        if(grounded)
        {
            if (jumpTimer > 0) { JUMP(); return; }
            loonTimer = LoonTime;
        }
        if (!Input.GetButtonDown("Jump")) return;
        if (!grounded) 
        { 
            if(loonTimer > 0) { JUMP(); return; }
            jumpTimer = JumpTime;
            return;
        }
        JUMP();
    }
    void JUMP()
    {
        // Clearing both timers makes one press give one jump, so a buffered press or the ground
        // grace period can't fire again.
        velocity.y = jumpPower;
        loonTimer = 0;
        jumpTimer = 0;
    }
    private void OnDrawGizmos()
    {
        if (funnyGizmos.Count == 0) return;
        foreach (Ray ray in funnyGizmos)
        {
            Gizmos.DrawLine(ray.origin, ray.origin + ray.direction * radius);
        }
        // The rays are cleared after drawing; HandleCollisions also clears the list each frame
        // before refilling it.
        funnyGizmos.Clear();
    }
}
