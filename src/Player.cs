/*
 * Runs one humanoid character's weapon fire, hit effects, ground movement and animator state each
 * physics step. SetWeapon and RemoveWeapon switch between armed and unarmed animation. FiringAuto
 * drives timed automatic shots and muzzle flash. A change to lastSniperBullet fires one sniper
 * shot. Shots that hit Main.mPlayer call Main.Hit for damage. When ikActive and mBike are set,
 * OnAnimatorIK pins hands, feet and knees to the bike's transforms.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class Player : MonoBehaviour
{
    public Animator animator;

    public bool ikActive;
    public bool foot;
    public Bike mBike;
    public Transform lookObj;

    public bool hasWeapon;
    public bool Riding;

    public Vector3 Dir = new Vector3();
    public float Speed = 1f;

    public static float DistToGround = 0.1f;
    public bool Grounded = true;

    public Vector2 InputAxis = new Vector2();

    public Transform Hit;

    public int WeaponAmmo = 100;

    public Rigidbody mRigidbody;
    float FireRate = 0.15f;
    float MuzzleActiveTime = 0.07f;

    public GameObject Weapon;
    public int WeaponID = 0;
    public AudioClip aHit;
    public AudioClip aJump;
    public AudioClip aSniper;
    public AudioClip aAK47;
    public AudioClip aScope;

    public Transform[] WeaponHolder;

    public bool Dead;

    public GameObject MuzzleFlash;

    public bool FiringAuto;

    /// <summary>
    /// The Layer hashes are full state paths compared with fullPathHash of layer 0. The others name
    /// animator triggers and float parameters.
    /// </summary>
    static int StandardMoveLayer = Animator.StringToHash("Base Layer.StandardMove");
    static int JumpLayer = Animator.StringToHash("Base Layer.jump_begin");
    static int AimMoveLayer = Animator.StringToHash("Base Layer.AimMove");
    static int AimMove = Animator.StringToHash("BeginAiming");
    static int BeginJump = Animator.StringToHash("BeginJump");
    static int BeginDie = Animator.StringToHash("Die");
    static int StandardMove = Animator.StringToHash("StandardMove");
    static int Blend = Animator.StringToHash("Blend");
    static int BlendSide = Animator.StringToHash("BlendSide");

    // Use this for initialization
    void Start()
    {
        animator = GetComponent<Animator>();
        mRigidbody = GetComponent<Rigidbody>();
        audioSource = GetComponent<AudioSource>();
        lodGroup = GetComponent<LODGroup>();
        // With LODON at 0, LOD 0 is forced every second, starting one second after Start.
        if (Main.LODON == 0)
        {
            InvokeRepeating("ForceIT", 1, 1);
        }
    }
    public void ForceIT()
    {
        lodGroup.ForceLOD(0);
    }
    void Update()
    {
    }

    public LODGroup lodGroup;

    public void SetWeapon(Transform lWeapon, int lWeaponID)
    {
        // Weapon 0 starts with 200 rounds and any other ID with 20. The ID also indexes
        // WeaponHolder, so it must lie within that array.
        if (lWeaponID == 0)
            WeaponAmmo = 200;
        else
            WeaponAmmo = 20;

        WeaponID = lWeaponID;
        hasWeapon = true;
        if (Weapon != null)
            Destroy(Weapon);
        Weapon = lWeapon.gameObject;
        Weapon.transform.parent = WeaponHolder[lWeaponID];
        Weapon.transform.localScale = Vector3.one;
        Weapon.transform.localRotation = Quaternion.identity;
        Weapon.transform.localPosition = Vector3.zero;
        
        animator.SetTrigger(AimMove);
        // Expects a child named "Shoot" whose first child is the flash object. Without it this
        // line throws after the weapon is already attached.
        MuzzleFlash = Weapon.transform.FindChild("Shoot").GetChild(0).gameObject;
    }

    public void RemoveWeapon()
    {
        hasWeapon = false;
        FiringAuto = false;
        Destroy(Weapon.gameObject);
        animator.SetTrigger(StandardMove);
    }
    public AudioSource audioSource;
    public float lastBullet;
    public float lastlastBullet;

    public void Fire()
    {
        audioSource.PlayOneShot(aAK47);
        WeaponAmmo--;
        RaycastHit hit;
        // The shot starts 0.2 ahead and 0.41 above the pivot and travels straight along the
        // character's facing. Any hit spawns a Hit effect facing out of the surface. Only a hit on
        // Main.mPlayer deals damage, 20 per round.
        Ray r = new Ray(transform.position + transform.forward * 0.2f + Vector3.up * 0.41f, transform.forward);
        if (Physics.Raycast(r, out hit))
        {
            Transform lHit = Instantiate(Hit);
            lHit.position = hit.point;
            lHit.forward = hit.normal;

            if (Main.mPlayer == null)
                return;

            if (hit.transform == Main.mPlayer.transform)
            {
                Main.Hit(20);
            }
        }
    }
    public int lastSniperBullet;
    public int lastlastSniperBullet;
    public Vector3 SniperDirection = new Vector3();
    public void FireSniper()
    {
        audioSource.PlayOneShot(aSniper);
        WeaponAmmo--;
        RaycastHit hit;
        // Sniper shots aim along SniperDirection instead of the facing, from 0.4 above the pivot.
        // A hit body carrying Fallout is triggered.
        Ray r = new Ray(transform.position + Vector3.up * 0.4f, SniperDirection);
        if (Physics.Raycast(r, out hit))
        {
            Transform lHit = Instantiate(Hit);
            lHit.position = hit.point;
            lHit.forward = hit.normal;
            if (hit.rigidbody != null && hit.rigidbody.GetComponent<Fallout>() != null)
            {
                hit.rigidbody.gameObject.GetComponent<Fallout>().activatenow();
            }

            if (Main.mPlayer == null)
                return;

            if (hit.transform == Main.mPlayer.transform)
            {
                // A target more than 10 units away also hears the shot through its own audio
                // source. Each sniper hit deals 100.
                if (Vector3.Distance(hit.point, transform.position) > 10)
                    Main.mPlayer.PlaySniperSound();
                Main.Hit(100);
            }
        }
    }

    public void PlaySniperSound()
    {
        audioSource.PlayOneShot(aSniper);
    }

    public void Die()
    {
        Dead = true;
        animator.SetTrigger(BeginDie);
    }
    public void Alive()
    {
        Dead = false;
        if (!hasWeapon)
            animator.SetTrigger(StandardMove);
        else
            animator.SetTrigger(AimMove);
    }

    void FixedUpdate()
    {
        if (Dead)
            return;
        // One sniper shot fires per step when the two counters differ, then they are synced. A
        // counter that jumped by several still fires once.
        if (lastlastSniperBullet != lastSniperBullet)
        {
            FireSniper();
            lastlastSniperBullet = lastSniperBullet;
        }

        if (FiringAuto && hasWeapon)
        {
            // Timing by seconds since lastBullet: under 0.07 the flash shows. Between 0.07 and
            // 0.15 it is set on and then off, so it ends off. Past 0.15 it is hidden, a round
            // fires and the clock restarts. Example: 0.05 on, 0.10 off, 0.16 fire.
            if (Time.time - lastBullet < FireRate)
            {
                MuzzleFlash.gameObject.SetActive(true);
            }
            if (Time.time - lastBullet > MuzzleActiveTime)
            {
                MuzzleFlash.gameObject.SetActive(false);
            }
            if (Time.time - lastBullet > FireRate)
            {
                Fire();
                lastBullet = Time.time;
            }
        }
        else if(hasWeapon && MuzzleFlash != null)
            MuzzleFlash.SetActive(false);
        Grounded = isGrounded();
        if (Grounded || Riding)
        {
            Main.isGrounded = true;
            // Firing holds the blend at 0 so the character stands still. Armed and on foot, Blend
            // is forced to 0 while BlendSide keeps the movement magnitude.
            float blend = FiringAuto ? 0 : Dir.magnitude;
            animator.SetFloat(Blend, blend);
            animator.SetFloat(BlendSide, blend);
            if (hasWeapon && !Riding)
            {
                animator.SetFloat(Blend, 0f);
                // Triggers are set only when layer 0 is not already in the target state. This
                // keeps them from being re-queued every step.
                if (animator.GetCurrentAnimatorStateInfo(0).fullPathHash != AimMoveLayer)
                    animator.SetTrigger(AimMove);
            }
            else if (animator.GetCurrentAnimatorStateInfo(0).fullPathHash != StandardMoveLayer)
                animator.SetTrigger(StandardMove);
            if (Dir != Vector3.zero)
            {
                // Velocity is replaced outright, vertical part included. While firing the
                // character only turns toward Dir.
                if (!FiringAuto)
                    mRigidbody.velocity = Dir * Speed;
                transform.forward = Dir;
            }
        }
        else if(animator.GetCurrentAnimatorStateInfo(0).fullPathHash != JumpLayer)
            animator.SetTrigger(BeginJump);
    }

    public void Jump()
    {
        // Grounded is the value from the last physics step. The 0.1 nudge upward comes before 3
        // units/s of upward speed is added.
        if (!Grounded)
            return;
        transform.position += Vector3.up * 0.1f;
        mRigidbody.velocity += Vector3.up * 3f;
        audioSource.PlayOneShot(aJump);
    }

    bool isGrounded()
    {
        // Any collider overlapping a sphere of radius DistToGround at the pivot counts, since no
        // layer mask is given.
        return Physics.CheckSphere(transform.position, DistToGround);
    }

    void OnAnimatorIK()
    {
        if (ikActive)
        {
            if (lookObj != null)
            {
                animator.SetLookAtWeight(1);
                animator.SetLookAtPosition(lookObj.position);
            }
            if (mBike != null)
            {
                // Full weight ties each limb goal and knee hint to the bike transform of the same
                // side.
                animator.SetIKPositionWeight(AvatarIKGoal.RightHand, 1);
                animator.SetIKRotationWeight(AvatarIKGoal.RightHand, 1);
                animator.SetIKPositionWeight(AvatarIKGoal.LeftHand, 1);
                animator.SetIKRotationWeight(AvatarIKGoal.LeftHand, 1);
                animator.SetIKPositionWeight(AvatarIKGoal.RightFoot, 1);
                animator.SetIKRotationWeight(AvatarIKGoal.RightFoot, 1);
                animator.SetIKPositionWeight(AvatarIKGoal.LeftFoot, 1);
                animator.SetIKRotationWeight(AvatarIKGoal.LeftFoot, 1);
                animator.SetIKHintPositionWeight(AvatarIKHint.RightKnee, 1);
                animator.SetIKHintPositionWeight(AvatarIKHint.LeftKnee, 1);

                animator.SetIKHintPosition(AvatarIKHint.RightKnee, mBike.rKnee.position);
                animator.SetIKHintPosition(AvatarIKHint.LeftKnee, mBike.lKnee.position);

                animator.SetIKPosition(AvatarIKGoal.RightHand, mBike.rHand.position);
                animator.SetIKRotation(AvatarIKGoal.RightHand, mBike.rHand.rotation);
                animator.SetIKPosition(AvatarIKGoal.LeftHand, mBike.lHand.position);
                animator.SetIKRotation(AvatarIKGoal.LeftHand, mBike.lHand.rotation);
                animator.SetIKPosition(AvatarIKGoal.RightFoot, mBike.rLeg.position);
                animator.SetIKRotation(AvatarIKGoal.RightFoot, mBike.rLeg.rotation);
                animator.SetIKPosition(AvatarIKGoal.LeftFoot, mBike.lLeg.position);
                animator.SetIKRotation(AvatarIKGoal.LeftFoot, mBike.lLeg.rotation);
            }
        }
        else
        {
            // Without ikActive, every IK and look-at weight is zeroed so the plain animation
            // shows.
            animator.SetIKPositionWeight(AvatarIKGoal.RightHand, 0);
            animator.SetIKRotationWeight(AvatarIKGoal.RightHand, 0);
            animator.SetIKPositionWeight(AvatarIKGoal.LeftHand, 0);
            animator.SetIKRotationWeight(AvatarIKGoal.LeftHand, 0);
            animator.SetIKPositionWeight(AvatarIKGoal.RightFoot, 0);
            animator.SetIKRotationWeight(AvatarIKGoal.RightFoot, 0);
            animator.SetIKPositionWeight(AvatarIKGoal.LeftFoot, 0);
            animator.SetIKRotationWeight(AvatarIKGoal.LeftFoot, 0);
            animator.SetIKHintPositionWeight(AvatarIKHint.RightKnee, 0);
            animator.SetIKHintPositionWeight(AvatarIKHint.LeftKnee, 0);
            animator.SetLookAtWeight(0);
        }
    }
}
