/*
 * Drives a 2D physics player. Each frame it reads input to push the body, jump, grab or release
 * ropes and toggle hiding, then applies its own horizontal damping. It tracks falls to detect
 * landings. Other components listen through the events declared here: jumps, long falls, landings
 * with the last fall speed, hiding, rope grab and release, death, and each frame the distance to
 * the nearest "Enemy" and to "Home". Once dead it ignores input and reloads Level1 after three
 * seconds.
 */
using FMODUnity;
using UnityEngine;
using UnityEngine.SceneManagement;

public class PlayerController : MonoBehaviour
{
    public delegate void OnDieEvent();
    public delegate void OnJumpEvent();
    public delegate void OnFallingEvent();
    /// <summary>
    /// speed is the last vertical velocity seen while falling, so it is below -4, for example -9.
    /// </summary>
    public delegate void OnTouchdownEvent(float speed);
    public delegate void OnHideEvent();
    public delegate void OnUnHideEvent();
    public delegate void OnRopeEvent();
    public delegate void OnRopeEndEvent();
    /// <summary>
    /// closest is 10000 when no "Enemy" object exists.
    /// </summary>
    public delegate void OnMonsterNearEvent(float closest);
    public delegate void OnHomeNearEvent(float closest);

    public event OnDieEvent OnDie;
    public event OnJumpEvent OnJump;
    public event OnFallingEvent OnFalling;
    public event OnTouchdownEvent OnTouchdown;
    public event OnHideEvent OnHide;
    public event OnUnHideEvent OnUnHide;
    public event OnRopeEvent OnRope;
    public event OnRopeEndEvent OnRopeEnd;
    public event OnMonsterNearEvent OnMonsterNear;
    public event OnHomeNearEvent OnHomeNear;

    [HideInInspector]
    public Rigidbody2D Body;
    public float Speed;
    public float JumpSpeed;
    public float UseDistance;
    public bool IsHidden;

    public Vector3[] Spawn1;
    public SpriteRenderer SpeechBubble;
    public Sprite[] Emoticons;
    public float SpeechBubbleDuration;

    /// <summary>
    /// Vector from player to rope at grab time; a non-zero value means the player is swinging.
    /// </summary>
    private Vector3 _stickOffset;
    /// <summary>
    /// Stays set after release until the next landing, which re-enables the rope's collider and
    /// clears it.
    /// </summary>
    private Transform _stickTo;
    private bool _isDead;
    private float _isDeadTimer;

    private bool _isFalling;
    private bool _isFallingLongTriggered;


    private float _lastFallingSpeed;
    private float _isFallingTime;

    /// <summary>
    /// Seconds with near-zero vertical speed; past 0.66 s jumping is allowed again.
    /// </summary>
    private float _isStaticTime;

    private Animator _animator;


    private bool _speechActive;
    private float _speechActiveTime;

    public ParticleSystem JumpEffect;
    private ParticleSystem _jumpEffectInst;

    [HideInInspector]
    public int CurrentLevel = 1;

    private bool _canJump = true;


    void Start()
    {
        // One particle instance, moved to each landing spot and replayed.
        _jumpEffectInst = Instantiate(JumpEffect);
        Body = GetComponent<Rigidbody2D>();
        // The first child holds the Animator and is mirrored to face the movement direction.
        _animator = transform.GetChild(0).GetComponent<Animator>();
        SpeechBubble.gameObject.SetActive(false);
    }

    void Update()
    {
        if (_isDead)
        {
            _isDeadTimer += Time.deltaTime;
            if (_isDeadTimer > 3.0f)
                SceneManager.LoadScene("_Scenes/Level1");
            return;
        }
        // Facing changes only on the ground and off a rope; velocity x of -0.1 or more keeps the
        // unflipped scale, so slight leftward drift doesn't flip.
        if (!_isFalling && _stickTo == null)
        {
            if (Body.velocity.x >= -0.1f)
                transform.GetChild(0).localScale = new Vector3(transform.localScale.x, transform.localScale.y, transform.localScale.z);
            else
                transform.GetChild(0).localScale = new Vector3(-transform.localScale.x, transform.localScale.y, transform.localScale.z);
        }
        if (_speechActive)
        {
            _speechActiveTime += Time.deltaTime;
            if (_speechActiveTime > SpeechBubbleDuration)
            {
                SpeechBubble.gameObject.SetActive(false);
                _speechActive = false;
                _speechActiveTime = 0.0f;
            }
        }

        if (!IsHidden)
        {
            var horizontal = Input.GetAxis("Horizontal");
            if (horizontal != 0.0f)
            {
                // While swinging the rope body is pushed (factor 5) instead of the player (factor
                // 60).
                if (_stickOffset != Vector3.zero)
                    _stickTo.GetComponent<Rigidbody2D>().AddForce(new Vector2(horizontal * Speed * Time.deltaTime * 5, 0));
                else
                    Body.AddForce(new Vector2(horizontal * Speed * Time.deltaTime * 60, 0));
            }
        }

        if (_stickTo == null)
            _stickOffset = Vector3.zero;

        if (Input.GetButtonDown("Jump") && _canJump && !IsHidden)
        {
            _canJump = false;

            Body.AddForce(new Vector2(0, JumpSpeed));

            OnJump?.Invoke();

            _animator.SetBool("Jump", true);
            _animator.SetBool("InAir", true);
        }

        if (Input.GetButtonDown("Use"))
        {
            CheckUsable();
        }

        // Body.simulated is off while swinging, so the position is pinned to the rope each frame.
        if (_stickOffset != Vector3.zero)
        {
            transform.position = _stickTo.position - _stickOffset;
        }

        // Horizontal damping per frame is 0.1·dt·60 near rest and 0.08·dt·60 otherwise: at dt =
        // 1/60, x speed 5 becomes 4.5 or 4.6.
        if (Mathf.Abs(Body.velocity.y) < 0.1)
        {
            _isStaticTime += Time.deltaTime;
            if (_isStaticTime > 0.66f)
            {
                _canJump = true;
            }
            Body.velocity = new Vector2(Body.velocity.x * (1.0f - 0.1f * Time.deltaTime * 60), Body.velocity.y);
        }
        else
        {
            _isStaticTime = 0.0f;
            _animator.SetBool("Jump", false);
            Body.velocity = new Vector2(Body.velocity.x * (1.0f - 0.08f * Time.deltaTime * 60), Body.velocity.y);
        }
        
        CheckEvents();
        CheckAnimParams();
    }

    private void CheckAnimParams()
    {
        // Uses total speed, so falling also sets IsWalking.
        if (Body.velocity.magnitude > 0.2f)
        {
            _animator.SetBool("IsWalking", true);
        }
        else
        {
            _animator.SetBool("IsWalking", false);
        }
    }


    private void CheckUsable()
    {
        // Use while swinging releases: physics resumes, the launch velocity comes from the rope's
        // velocity plus 0.2 up, and the rope's collider is turned off until the next landing.
        if (_stickOffset != Vector3.zero)
        {
            Body.simulated = true;
            var forwardBump = _stickTo.GetComponent<Rigidbody2D>().velocity * Time.deltaTime * JumpSpeed / 5.0f;
            Body.velocity = new Vector2(forwardBump.x, forwardBump.y + 0.2f);

            _stickTo.GetComponent<CircleCollider2D>().enabled = false;

            _stickOffset = Vector3.zero;

            transform.SetParent(null);

            OnRopeEnd?.Invoke();
            _animator.SetBool("IsSwing", false);
            return;
        }

        // Every rope within UseDistance is grabbed and pushed; with several in range the last one
        // found remains attached.
        foreach (var o in GameObject.FindGameObjectsWithTag("Rope"))
        {
            var dif = o.transform.position - transform.position;
            
            if (dif.magnitude < UseDistance)
            {
                transform.SetParent(o.transform);
                o.GetComponent<Rigidbody2D>().AddForce(Body.velocity * Time.deltaTime * 1000.0f);

                Body.simulated = false;
                _stickOffset = dif;
                _stickTo = o.transform;

                OnRope?.Invoke();

                _animator.SetBool("IsSwing", true);

                var t = o.GetComponent<TriggerLink>();
                if (t != null)
                {
                    t.TriggerExecute();
                }
            }
        }

        // This also runs after a rope grab; each Hide object in range that has no
        // TriggerActivation or is activated toggles hiding, so two in range cancel out.
        foreach (var g in GameObject.FindGameObjectsWithTag("Hide"))
        {
            var dif = g.transform.position - transform.position;
            var link = g.GetComponent<TriggerActivation>();
            if (dif.magnitude < UseDistance)
            {
                if (link == null || link.IsActivated)
                {
                    IsHidden = !IsHidden;

                    if (IsHidden)
                    {
                        _animator.SetBool("IsHidden", true);
                        OnHide?.Invoke();
                    }
                    else
                    {
                        _animator.SetBool("IsHidden", false);
                        OnUnHide?.Invoke();
                    }
                }
            }
        }
    }

    private void CheckEvents()
    {
        // Falling means vertical speed below -4; its duration accumulates for OnFalling.
        if (Body.velocity.y < -4)
        {
            _isFalling = true;
            _isFallingTime += Time.deltaTime;
            _lastFallingSpeed = Body.velocity.y;
        }
        else
        {
            if (_isFalling)
            {
                // Fires on the first frame speed rises to -4 or above after a fall.
                OnTouchdown?.Invoke(_lastFallingSpeed);
                _lastFallingSpeed = 0.0f;

                _canJump = true;
                _isFalling = false;
                _isFallingTime = 0.0f;
                _isFallingLongTriggered = false;

                // Dust is placed 1.66 below the player's position.
                _jumpEffectInst.transform.position = new Vector3(transform.position.x, transform.position.y - 1.66f, -0.1f);
                _jumpEffectInst.Play();

                _animator.SetBool("InAir", false);

                if (_stickTo != null)
                {
                    _stickTo.GetComponent<CircleCollider2D>().enabled = true;
                    _stickTo = null;
                }
            }
        }

        // OnFalling fires once per fall, after 0.5 s.
        if (_isFallingTime > 0.5f && !_isFallingLongTriggered)
        {
            _isFallingLongTriggered = true;
            OnFalling?.Invoke();
        }

        // && binds first: death when x < 700 and y < -5, or at any x when y < -34; x 800, y -10
        // survives.
        if (transform.position.x < 700 && transform.position.y < -5 || transform.position.y < -34)
        {
            // Runs once, because Update returns early after death.
            die();
        }

        var monsters = GameObject.FindGameObjectsWithTag("Enemy");
        var monsterClosest = 10000.0f;

        foreach (var m in monsters)
        {
            var mDif = (transform.position - m.transform.position).magnitude;
            if (mDif < monsterClosest)
                monsterClosest = mDif;
        }
        OnMonsterNear?.Invoke(monsterClosest);

        // Needs an object tagged "Home" in the scene, otherwise this throws each frame.
        var homeClosest = (GameObject.FindGameObjectWithTag("Home").transform.position - transform.position).magnitude;
        OnHomeNear?.Invoke(homeClosest);
    }

    public void die()
    {
        _isDead = true;
        Body.velocity = Vector2.zero;
        OnDie?.Invoke();
        _animator.SetBool("IsDead", true);
    }

    public void SetSpeechBubble(int num)
    {
        SpeechBubble.gameObject.SetActive(true);
        // num must be a valid index into Emoticons; the timer isn't reset here, so a call while a
        // bubble is showing doesn't lengthen it.
        SpeechBubble.transform.GetChild(0).GetComponent<SpriteRenderer>().sprite = Emoticons[num];
        _speechActive = true;
    }
}
