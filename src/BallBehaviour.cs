/*
 * Drives one ball in a 2D physics puzzle. It fades the ball's renderers, tracks the touch zones it
 * overlaps, reacts to exits, portals, death zones and force fields, and counts down a rebound
 * budget on each collision. Trigger callbacks add touch zones to touchZones. FixedUpdate prunes
 * hidden ones, highlights the rest and starts slow motion, while RemoveCurrentTz hides them on
 * rebounds, portals and deaths. vel is sampled each FixedUpdate and reused by exit speed clamping
 * and by BounceDraw, which splits a ball named BallContainer into new balls. Each completed portal
 * trip appends a trail whose age lives in the parallel lifeTimers list at activeTrailIndex.
 */
using UnityEngine;
using System.Collections;
using IS.Gesture.Assets.Scripts.Tools.NoLinq;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine.UI;

public class BallBehaviour : MonoBehaviour
{
    /// <summary>
    /// Gates every trigger, collision and FixedUpdate handler. It is cleared during a portal
    /// transit, on entering an exit and by KillBall, so KillBall acts only once.
    /// </summary>
    [SerializeField] bool alive = true;
    GameObject trailRendererPrefab;
    /// <summary>
    /// Trails in creation order: entry 0 is the child found in Start, and later entries are clones
    /// added after each portal jump.
    /// </summary>
    List<TrailRenderer> trailRenderers;
    /// <summary>
    /// Age in seconds of each trail, kept at the same index as trailRenderers and fed into each
    /// trail's time when the ball dies or exits.
    /// </summary>
    [SerializeField]
    List<float> lifeTimers;
    /// <summary>
    /// Always the last trail index, because it is incremented exactly when OnPortal appends a
    /// clone.
    /// </summary>
    int activeTrailIndex;
    [SerializeField]
    internal bool Active;
    /// <summary>
    /// Tweened from 1.2 to 0 by GotToCenterOfExit and copied into the active trail's time,
    /// shrinking the trail while the ball settles into an exit.
    /// </summary>
    [SerializeField] float timerToLerp = 0f;
    /// <summary>
    /// Touch zones currently overlapped. Destroyed or hidden entries may linger until FixedUpdate
    /// or RemoveCurrentTz drops them.
    /// </summary>
    [SerializeField]
    List<GameObject> touchZones;
    /// <summary>
    /// Read before the physics step, so the collision handler sees the pre-impact velocity rather
    /// than the bounced one.
    /// </summary>
    Vector2 vel;
    /// <summary>
    /// Speed snapshot taken when entering a slow-mo circle zone or a portal. On leaving a touch
    /// zone it caps the exit speed.
    /// </summary>
    Vector2 TZVel;
    /// <summary>
    /// Starting rebound count, read once, used as the denominator of the rebound pitch.
    /// </summary>
    int totRebounds;
    Renderer[] rends;
    /// <summary>
    /// Set by any OnTriggerStay2D and cleared by any exit. While set, FixedUpdate neither kills nor
    /// dims a slow ball.
    /// </summary>
    [SerializeField]bool isOnTrigger;
    #region MonoBehaviour
    /// <summary>
    /// Lists are built before Fade runs. Fade(1, true, true, 0) snaps opacity to 0 and tweens it to
    /// 1, so every ball fades in.
    /// </summary>
    void Start ( )
    {
        trailRenderers = new List<TrailRenderer> ( );
        lifeTimers = new List<float> ( );
        lifeTimers.Add ( 0f );
        alive = true;
        trailRenderers.Add ( transform.GetComponentInChildren<TrailRenderer> ( ) );
        // The child trail's GameObject becomes the template that OnPortal clones after each jump.
        trailRendererPrefab = trailRenderers[ 0 ].gameObject;
        // Only balls named "Ball" show their count; BounceDraw gives every spawned ball this name.
        if ( name == "Ball" )
        {
            GetComponent<TextMeshUpdater> ( ).UpdateText ( GetComponent<PrefabParameters> ( ).Parameters.GenericValue.ToString ( ) );

        }
        touchZones = new List<GameObject> ( );
        totRebounds = GetComponent<PrefabParameters> ( ).Parameters.GenericValue;
        rends = transform.GetComponentsInChildren<Renderer> ( );
        Fade ( 1f, true, true, 0f );
    }

    /// <summary>
    /// Renderer.material yields a per-renderer material instance, so one ball's fade leaves others
    /// sharing the asset untouched. Renderers lacking _Opacity, and objects named TrailContainer,
    /// are skipped.
    /// </summary>
    public void Fade ( float _endValue, bool tween, bool _reset = false,float _startValue=0 )
    {
        for ( int i = 0; i < rends.Length; i++ )
        {
            if ( rends[ i ] != null && rends[ i ].material.HasProperty ( "_Opacity" ) && rends[ i ].gameObject.name != "TrailContainer" )
            {
                // Kills any running tween on the material and jumps to _startValue, so the new
                // tween starts from a known value instead of fighting the old one.
                if ( _reset )
                {
                    ShortcutExtensions.DOKill ( rends[ i ].material );
                    rends[ i ].material.SetFloat ( "_Opacity", _startValue );
                }
                if ( tween )
                {
                    // Tweened changes take 0.25 seconds; the untweened path applies the value at
                    // once.
                    rends[ i ].material.DOFloat ( _endValue, "_Opacity", .25f );
                }
                else
                {
                    rends[ i ].material.SetFloat ( "_Opacity", _endValue );
                }
            }


        }
    }


    /// <summary>
    /// Counts entries of any kind. It creates the list if Start has not run yet, so callers never
    /// read a null list.
    /// </summary>
    public int GetSlowMoTZ ( )
    {
        if ( touchZones == null ) 
        {
            
            touchZones = new List<GameObject>();

        }

        return touchZones.Count;
    }

    /// <summary>
    /// Only the first call crossfades the animator into the moving state. Active also enables trail
    /// ageing in Update and the slow-ball kill and fade in FixedUpdate.
    /// </summary>
    public void GoActive ( )
    {
        if ( !Active )
        {
            GetComponent<Animator> ( ).CrossFade ( "Ball@Moving", 2f );
            Active = true;
        }
    }

    /// <summary>
    /// The tag checks are independent ifs, so each matching branch runs. All are skipped when the
    /// ball is not alive or the game is not in Game mode.
    /// </summary>
    void OnTriggerEnter2D ( Collider2D _trig )
    {
        if ( alive && Singleton<GameManager>.Instance.GameMode == GameManager.GameModes.Game )
        {


            if ( _trig.gameObject.tag == "Exit" )
            {
                RemoveCurrentTz ( );
                // Disabling the collider, stopping the body and making it kinematic hands the
                // ball's motion over to the exit tweens. Trails shorten to 0.5 seconds and opacity
                // is restored to full.
                GetComponent<Collider2D> ( ).enabled = false;
                for ( int i = 0; i < trailRenderers.Count; i++ )
                {
                    trailRenderers[ i ].time = .5f;

                }
                GetComponent<Rigidbody2D> ( ).velocity = Vector2.zero;
                GetComponent<Rigidbody2D> ( ).Sleep ( );
                GetComponent<Rigidbody2D> ( ).isKinematic = true;
                Fade ( 1f, false, false, 0f );
                // The exit's GenericValue is how many balls it still needs. At 1 or less this ball
                // completes it: the exit's collider is disabled, the ball parents to the exit's
                // first child, the text fades and the level end is checked. For example, an exit
                // showing 3 instead drops to 2 and shows the new count.
                if ( _trig.gameObject.GetComponent<PrefabParameters> ( ).GenericValue <= 1 )
                {
                    _trig.gameObject.GetComponent<Collider2D> ( ).enabled = false;
                    transform.SetParent ( _trig.gameObject.transform.GetChild ( 0 ) );
                    StartCoroutine ( FadeText ( _trig.gameObject.GetComponent<TextMeshUpdater> ( ).TextMesh, 1f ) );
                    Singleton<AudioManager>.Instance.AddSFX ( Singleton<AudioManager>.Instance.ExitCompleteEnter );
                    StartCoroutine ( GotToCenterOfExit ( Vector3.zero, true ) );
                    Singleton<GameManager>.Instance.CheckLevelEnd ( );
                }
                else
                {
                    transform.SetParent ( _trig.gameObject.transform );
                    _trig.gameObject.GetComponent<PrefabParameters> ( ).GenericValue--;
                    _trig.gameObject.GetComponent<TextMeshUpdater> ( ).UpdateText ( _trig.gameObject.GetComponent<PrefabParameters> ( ).GenericValue.ToString ( ) );
                    StartCoroutine ( GotToCenterOfExit ( Vector3.zero, false ) );
                    Singleton<AudioManager>.Instance.AddSFX ( Singleton<AudioManager>.Instance.ExitPasFinie, true );
                }
                // Cleared after either branch, so no further trigger, collision or FixedUpdate
                // logic touches this ball.
                alive = false;
            }

            // Requires a Portal component with a partner. vel is saved into TZVel, the portal
            // counter and achievements update, and OnPortal moves the ball to the partner's
            // position.
            if ( _trig.gameObject.tag == "Portal" && _trig.gameObject.GetComponent<Portal> ( ) != null && _trig.gameObject.GetComponent<Portal> ( ).AssociatedPortal != null )
            {
                TZVel = vel;
                Singleton<AudioManager>.Instance.AddSFX ( Singleton<AudioManager>.Instance.PortalIn, true );
                Singleton<EventManager>.Instance.portalsV++;
                Singleton<EventManager>.Instance.CheckPortalsAchievements ( );
                _trig.gameObject.GetComponent<Portal> ( ).OnCollide ( );
                StartCoroutine ( OnPortal ( _trig.gameObject.GetComponent<Portal> ( ).AssociatedPortal.transform.position,_trig.gameObject.transform.position ) );
                _trig.gameObject.GetComponent<Portal> ( ).AssociatedPortal.OnOut ( );
                RemoveCurrentTz ( );
            }

            if ( _trig.gameObject.tag == "TouchZone" )
            {
                // Only the slow-mo circle zone snapshots the speed used later to cap the exit
                // speed.
                if ( _trig.gameObject.name == "T_SlowMoTouchZoneCirc" )
                {
                    TZVel = vel;
                }
                touchZones.Add ( _trig.gameObject );

            }

            if ( _trig.gameObject.tag == "DeathZone" )
            {
                // Destroy is deferred to the end of the frame, so the sound, the particles at
                // transform.position and RemoveCurrentTz still work after KillBall.
                KillBall ( );
                Singleton<AudioManager>.Instance.AddSFX ( Singleton<AudioManager>.Instance.BallExplosion, true );
                Singleton<GraphicsManager>.Instance.InstanciateParticle (  transform.position, transform.rotation, Singleton<GraphicsManager>.Instance.DeathParticles, 10  );
                RemoveCurrentTz ( );
            }
        }
    }

    /// <summary>
    /// Runs every physics step while a trigger overlaps, so the field forces accumulate
    /// continuously.
    /// </summary>
    void OnTriggerStay2D ( Collider2D _trig )
    {
        if ( alive && Singleton<GameManager>.Instance.GameMode == GameManager.GameModes.Game )
        {

            if ( _trig.gameObject.tag == "Booster" )
            {
                // Pushes along the booster's up axis with strength Force × 100.
                GetComponent<Rigidbody2D> ( ).AddRelativeForce ( _trig.transform.up * _trig.GetComponent<PrefabParameters> ( ).Parameters.Force * 100, ForceMode2D.Force );

            }

            if ( _trig.gameObject.tag == "Repulsive" )
            {
                // The direction from the field's centre to the ball; repulsion pushes along it
                // with Force × 50.
                Vector2 _dir = transform.position - _trig.transform.position;
                GetComponent<Rigidbody2D> ( ).AddRelativeForce ( _dir.normalized * _trig.GetComponent<PrefabParameters> ( ).Parameters.Force * 50, ForceMode2D.Force );

            }
            if ( _trig.gameObject.tag == "Attractive" )
            {
                Vector2 _dir = transform.position - _trig.transform.position;
                // The same direction reversed, pulling the ball toward the field's centre.
                GetComponent<Rigidbody2D> ( ).AddRelativeForce ( ( -_dir ).normalized * _trig.GetComponent<PrefabParameters> ( ).Parameters.Force * 50, ForceMode2D.Force );

            }
            if ( _trig.gameObject.tag == "Slower" )
            {
                // Lerp clamps t to 1. With Force 2 and fixedDeltaTime 0.02, t is 0.2, so 20% of
                // the velocity is removed each step.
                GetComponent<Rigidbody2D> ( ).velocity = Vector2.Lerp ( GetComponent<Rigidbody2D> ( ).velocity, Vector2.zero, _trig.GetComponent<PrefabParameters> ( ).Parameters.Force * Time.fixedDeltaTime * 5f );

            }

            // Also checked on stay. Enter does not fire again for a zone already overlapped when
            // alive turns true after a portal transit.
            if ( _trig.gameObject.tag == "DeathZone" )
            {
                KillBall ( );
                Singleton<AudioManager>.Instance.AddSFX ( Singleton<AudioManager>.Instance.BallExplosion, true );
                Singleton<GraphicsManager>.Instance.InstanciateParticle ( transform.position, transform.rotation, Singleton<GraphicsManager>.Instance.DeathParticles, 10 );
                RemoveCurrentTz ( );
            }

            // Re-adds a touch zone that Enter missed, for example while alive was false. Instance
            // IDs are compared so the same zone is not listed twice.
            bool _added = false;
            if ( _trig.gameObject.GetComponent<Collider2D> ( ).tag == "TouchZone" )
            {
                for ( int i = 0; i < touchZones.Count; i++ )
                {
                    if ( touchZones[ i ].GetInstanceID ( ) == _trig.gameObject.GetInstanceID ( ) )
                    {
                        _added = true;
                    }
                }
                if ( !_added ) 
                {
                    touchZones.Add ( _trig.gameObject );
                }
            }

            isOnTrigger = true;

        }
    }

    /// <summary>
    /// Leaving a touch zone consumes it: the zone is marked inactive, hidden and faded out.
    /// </summary>
    void OnTriggerExit2D ( Collider2D _trig )
    {
        if ( alive && Singleton<GameManager>.Instance.GameMode == GameManager.GameModes.Game )
        {
            if ( _trig.gameObject.tag == "TouchZone" )
            {
                Singleton<GameManager>.Instance.InactiveObjects.Add ( _trig.gameObject );
                _trig.gameObject.SetVisible ( false );
                _trig.gameObject.GetComponent<PrefabParameters> ( ).FadeOut ( );
                // Without a snapshot, TZVel becomes (50, 50), a cap of about 70.7.
                if ( TZVel.magnitude == 0 )
                {
                    TZVel = Vector2.one * 50;
                }
                // While the time scale differs from 1, or when leaving the slow-mo circle, the
                // speed is capped at TZVel's magnitude along vel's direction. For example, a cap
                // of 30 turns a speed of 45 into 30 in the same direction.
                if ( Time.timeScale != 1f )
                {
                    if ( GetComponent<Rigidbody2D> ( ).velocity.magnitude > TZVel.magnitude )
                    {
                        GetComponent<Rigidbody2D> ( ).velocity = TZVel.magnitude * vel.normalized;
                    }
                }
                if ( _trig.gameObject.name == "T_SlowMoTouchZoneCirc" )
                {
                    if ( GetComponent<Rigidbody2D> ( ).velocity.magnitude > TZVel.magnitude )
                    {
                        GetComponent<Rigidbody2D> ( ).velocity = TZVel.magnitude * vel.normalized;
                    }
                }
                // Removes only this zone's entry, leaving other overlapped zones in place.
                RemoveCurrentTz ( _trig.gameObject );
            }

            // Cleared by any trigger exit, even while another trigger still overlaps, until the
            // next OnTriggerStay2D sets it again.
            isOnTrigger = false;


        }
    }

    /// <summary>
    /// Every collision while alive counts as a rebound, and the first one activates the ball.
    /// </summary>
    void OnCollisionEnter2D ( Collision2D _col )
    {
        
        if ( alive && Singleton<GameManager>.Instance.GameMode == GameManager.GameModes.Game )
        {
            if ( !Active )
            {
                GoActive ( );
            }
            // Speed is clamped to 120 and divided by 500, giving 0 to 0.24. At speed 60 the value
            // is 0.12: rumble amplitude 0.22, duration 0.42 and particle rate round(0.12 × 50 + 2)
            // = 8.
            float _camRumbleMag = ( GetComponent<Rigidbody2D> ( ).velocity.magnitude > 120 ? 120 : GetComponent<Rigidbody2D> ( ).velocity.magnitude ) / 500;
            Singleton<CameraManager>.Instance.RumbleInstant ( new Vector2 ( .1f + _camRumbleMag, .1f + _camRumbleMag ), .3f + _camRumbleMag );
            int _particleRate = Mathf.RoundToInt ( _camRumbleMag * 50 + 2 );



            Singleton<GraphicsManager>.Instance.CheckName ( true, _col.contacts[ 0 ].point, Quaternion.identity, _col.collider.gameObject.name, _particleRate, default ( Vector3 ), _col.contacts[ 0 ].normal );
            Singleton<GameManager>.Instance.OnRebound ( );
            Singleton<EventManager>.Instance.reboundsV++;

            // Every rebound consumes all visible touch zones the ball is in.
            RemoveCurrentTz ( );
            // A destructible shape is hidden, counted and burst into particles scaled by its size.
            // For example, localScale (2, 2, 2) gives a sqrMagnitude of 12 and 30 particles.
            if ( _col.collider.gameObject.tag == "Destructible" )
            {
                Singleton<GameManager>.Instance.InactiveObjects.Add ( _col.collider.gameObject );
                _col.collider.gameObject.SetVisible ( false );
                Singleton<EventManager>.Instance.shapesV++;
                Singleton<EventManager>.Instance.ChecShapesAchievements ( );
                Singleton<GraphicsManager>.Instance.CheckName ( false, _col.collider.gameObject.transform.position, _col.collider.gameObject.transform.rotation, _col.collider.gameObject.name, Mathf.RoundToInt ( _col.collider.gameObject.transform.localScale.sqrMagnitude*2.5f ), _col.collider.gameObject.transform.localScale );
            }

            if ( name != "BallContainer" )
            {
                // GenericValue holds the rebounds left. The pitch uses the value before the
                // decrement: with 5 in total, 5 left gives 0.8 and 1 left gives (1 − 0.2) × 0.8 +
                // 0.8 = 1.44, so the pitch rises as rebounds run out. A hit with 0 left kills the
                // ball.
                if ( GetComponent<PrefabParameters> ( ).Parameters.GenericValue > 0 )
                {
                    float _percent = ( 1f - (float)GetComponent<PrefabParameters> ( ).Parameters.GenericValue / totRebounds ) *.8f +.8f;
                    GetComponent<PrefabParameters> ( ).Parameters.GenericValue--;
                    Singleton<AudioManager>.Instance.AddSFX ( Singleton<AudioManager>.Instance.RebondNormal, true, _percent );
                }
                else
                {
                    Singleton<AudioManager>.Instance.AddSFX ( Singleton<AudioManager>.Instance.BallExplosion, true );
                    Singleton<GraphicsManager>.Instance.InstanciateParticle ( transform.position, transform.rotation, Singleton<GraphicsManager>.Instance.DeathParticles, 10 );
                    KillBall ( );
                }
                // Still safe after KillBall because Destroy is deferred.
                GetComponent<TextMeshUpdater> ( ).UpdateText ( GetComponent<PrefabParameters> ( ).Parameters.GenericValue.ToString ( ) );

            }
            else
            {

                Debug.DrawRay ( _col.contacts[ 0 ].point, _col.contacts[ 0 ].normal * 3, Color.red, 2f );

                // A BallContainer splits into GenericValue balls built from the prefab named
                // "Ball", fanned around the reflection of vel, and is then destroyed.
                BounceDraw ( vel, _col.contacts[ 0 ].normal, _col.contacts[ 0 ].point, GetComponent<PrefabParameters> ( ).Parameters.GenericValue, PrefabsCollection.Instance.listOfPrefabs.FirstOrDefault ( o => o.name == "Ball" ) as GameObject );
                Singleton<GraphicsManager>.Instance.InstanciateParticle ( transform.position, transform.rotation, Singleton<GraphicsManager>.Instance.DeathParticles, 3 );
                Singleton<AudioManager>.Instance.AddSFX ( Singleton<AudioManager>.Instance.RebondBallContainer );
                Singleton<EventManager>.Instance.multiBV++;
                Singleton<EventManager>.Instance.CheckMultiBallsAchievements ( );
                KillBall ( );
            }
        }
    }

    /// <summary>
    /// Reflects the entrance direction across the surface and spawns numberOfBounce balls fanned
    /// around the reflection. A count of zero spawns none. A zero EntranceVec yields a zero
    /// reflection, so the spawned balls start at rest.
    /// </summary>
    public void BounceDraw ( Vector3 EntranceVec, Vector3 SurfaceNormal, Vector3 impactPos, int numberOfBounce, GameObject ball )
    {
        // Rotating the normal by −90° about z gives the in-plane surface tangent.
        Vector3 surfaceTangent = Quaternion.Euler ( -Vector3.forward * 90f ) * SurfaceNormal;


        Debug.DrawLine ( impactPos, impactPos + SurfaceNormal, Color.blue, 3f );

        Vector3 surfaceNormal = SurfaceNormal.normalized;
        Vector3 entranceVector = EntranceVec.normalized;
        float entranceMagnitude = EntranceVec.magnitude;

        Vector3 normalComponent = Vector3.Project ( entranceVector, surfaceNormal );
        Vector3 tangentComponent = Vector3.Project ( entranceVector, surfaceTangent.normalized );
        Debug.DrawLine ( impactPos, impactPos + tangentComponent, Color.green, 3f );

        Vector3 refractedVector;
        // Keeping the tangential part and negating the normal part mirrors the unit direction
        // across the surface. It is then scaled back to the entrance speed.
        Vector3 reflected = tangentComponent - normalComponent;

        // The reflection's angle from the surface, which sets how wide the fan spreads.
        float angle = Vector3.Angle ( tangentComponent, reflected );
        refractedVector = reflected * entranceMagnitude;




        for ( int i = 0; i < numberOfBounce; i++ )
        {
            // _mod2 spaces the balls evenly inside (−1, 1). With 3 balls it is −0.5, 0 and 0.5,
            // giving rotations of −angle/2, 0 and +angle/2, so with an odd count the middle ball
            // follows the exact reflection.
            float _mod = ( i + 1 ) / ( numberOfBounce + 1f );
            float _mod2 = _mod * 2 - 1;
            GameObject _ball = Instantiate ( ball, transform.position, Quaternion.identity );
            _ball.name = "Ball";
            _ball.layer = 11;
            // GenericVector[1] sets each child's rebound budget and GenericVector[0] sets its
            // uniform scale. Children share the container's parent and are registered in
            // GameManager.Balls.
            _ball.GetComponent<PrefabParameters> ( ).Parameters.GenericValue = (int)GetComponent<PrefabParameters> ( ).Parameters.GenericVector[ 1 ];
            _ball.transform.SetParent ( transform.parent );
            _ball.transform.localScale = Vector2.one * GetComponent<PrefabParameters> ( ).Parameters.GenericVector[ 0 ];
            _ball.GetComponent<BallBehaviour> ( ).GoActive ( );
            _ball.GetComponent<Rigidbody2D> ( ).velocity = Quaternion.Euler ( Vector3.forward * ( _mod2 * angle ) ) * refractedVector;
            Singleton<GameManager>.Instance.Balls.Add ( _ball );
            Debug.DrawLine ( impactPos, impactPos + Quaternion.Euler ( Vector3.forward * ( _mod2 * angle ) ) * refractedVector * 3f, Color.green, 3f );
        }


    }

    /// <summary>
    /// Lerps from the current colour each frame with t rising toward 1, so the fade speeds up. It
    /// stops once _duration seconds of frame time have passed.
    /// </summary>
    IEnumerator FadeText ( TextMesh _text, float _duration )
    {
        float _elapsed = 0f;
        while ( _elapsed < _duration )
        {
            _text.color = Color.Lerp ( _text.color, UltraUtils.TrueClear, _elapsed / _duration );
            _elapsed += Time.deltaTime;
            yield return new WaitForEndOfFrame ( );
        }

    }

    IEnumerator OnPortal ( Vector3 _pos, Vector3 _secPos )
    {

        // The current trail is left at the entry portal and detached so it stays behind when the
        // ball jumps.
        trailRenderers[ activeTrailIndex ].transform.position = _secPos;
        trailRenderers[ activeTrailIndex ].transform.SetParent ( transform.root );
        Vector2 _vel = GetComponent<Rigidbody2D> ( ).velocity;
        GetComponent<Rigidbody2D> ( ).velocity = Vector2.zero;
        GetComponent<Rigidbody2D> ( ).Sleep ( );
        // The ball is frozen, made a trigger and marked not alive, so nothing collides with or
        // counts it during the jump.
        GetComponent<Collider2D> ( ).isTrigger = true;
        alive = false;
        yield return new WaitForFixedUpdate ( );
        // MovePosition takes effect at the next physics step; the move is issued across two fixed
        // steps before physics, collision and velocity are restored.
        GetComponent<Rigidbody2D> ( ).MovePosition ( _pos );
        yield return new WaitForFixedUpdate ( );
        GetComponent<Rigidbody2D> ( ).MovePosition ( _pos );
        GetComponent<Rigidbody2D> ( ).WakeUp ( );
        GetComponent<Collider2D> ( ).isTrigger = false;
        GetComponent<Rigidbody2D> ( ).velocity = _vel;
        yield return new WaitForFixedUpdate ( );
        // One step after arrival, a fresh trail is cloned at the new position, given an age of 0
        // and made active, and the ball becomes alive again.
        GameObject _clone = Instantiate ( trailRendererPrefab, GetComponent<Rigidbody2D> ( ).position, Quaternion.identity );
        activeTrailIndex++;
        _clone.transform.SetParent ( transform );
        trailRenderers.Add ( _clone.GetComponent<TrailRenderer> ( ) );
        lifeTimers.Add ( 0f );
        alive = true;

    }

    /// <summary>
    /// Guarded by alive, so repeat calls from the collision, trigger and FixedUpdate paths do
    /// nothing.
    /// </summary>
    public void KillBall ( )
    {
        if ( alive )
        {
            GetComponent<Rigidbody2D> ( ).Sleep ( );
            GetComponent<Rigidbody2D> ( ).isKinematic = true;
            StopAllCoroutines ( );
            // Detaches the trails before Destroy so they outlive the ball.
            GetTrailOut ( );
            GetComponent<Collider2D> ( ).enabled = false;
            Destroy ( gameObject );
            Singleton<EventManager>.Instance.ballsV++;
            Singleton<EventManager>.Instance.CheckBallsAchievements ( );
            alive = false;
        }
    }




    /// <summary>
    /// The active trail is moved to the scene root so it survives the ball. Each trail then lives
    /// for its age plus one second, skipping destroyed entries.
    /// </summary>
    public void GetTrailOut ( bool _lifeT = true )
    {
        trailRenderers[ activeTrailIndex ].transform.SetParent ( transform.root );
        // With _lifeT false and a parent of that name, the trail is only detached.
        if (  !_lifeT && transform.parent.name == "ballContainer"  )
        {
            return;
        }
        for ( int i = 0; i < trailRenderers.Count; i++ )
        {
            if ( trailRenderers[ i ] != null )
            {
                trailRenderers[ i ].time = lifeTimers[ i ] + 1;
            }
        }
    }



    /// <summary>
    /// Removes the Rigidbody2D entirely and tweens the ball to its parent's origin, which is the
    /// exit, or the exit's first child when the exit is complete.
    /// </summary>
    IEnumerator GotToCenterOfExit ( Vector3 _to, bool end = true )
    {
        GetComponent<Animator> ( ).CrossFade ( "Ball@Nothing", .5f);
        GetComponent<Rigidbody2D> ( ).constraints = RigidbodyConstraints2D.None;
        Destroy ( GetComponent<Rigidbody2D> ( ) );
        yield return new WaitForFixedUpdate ( );
        for ( int i = 0; i < trailRenderers.Count; i++ )
        {
            trailRenderers[ i ].time = lifeTimers[ i ] + 1;

        }
        timerToLerp = 1.2f;
        // A completing ball shrinks to 0.96 and spins its text, or the big ball container, through
        // 6000° over 2 seconds. Otherwise it grows to 1.57 and its text fades out.
        if ( end )
        {
            transform.DOScale ( Vector3.one * .96f, .5f ).SetEase ( Ease.OutQuart );
        }
        else
        {
            transform.DOScale ( Vector3.one*1.57f, .5f ).SetEase ( Ease.OutQuart );
        }
        transform.DOLocalMove ( Vector3.zero, 1.1f ).SetEase ( Ease.OutQuart );
        if ( end )
        {
            if ( GetComponent<TextMeshUpdater> ( ) != null )
            {
                ( GetComponent<TextMeshUpdater> ( ).TextMesh ).transform.DORotate ( new Vector3 ( 0, 0, 6000 ), 2f, RotateMode.FastBeyond360 ).SetEase ( Ease.InQuart );
            }
            else if ( GetComponent<BigBallBehaviour> ( ) != null )
            {
                GetComponent<BigBallBehaviour> ( ).Container.DORotate ( new Vector3 ( 0, 0, 6000 ), 2f, RotateMode.FastBeyond360 ).SetEase ( Ease.InQuart );
            }
        }
        else 
        {
            DOTween.To ( () => GetComponent<TextMeshUpdater> ( ).TextMesh.color, x => GetComponent<TextMeshUpdater> ( ).TextMesh.color = x, UltraUtils.TrueClear, 1f);
        }
        transform.Rotate ( 0, 0, 50, Space.Self );
        DOTween.To ( () => timerToLerp, x => timerToLerp = x, 0f, 1.3f );
        // Copies the tweened timer into the active trail each frame until it drops below 0.001 or
        // the trail is destroyed.
        while ( timerToLerp >= .001f && trailRenderers[ activeTrailIndex ] != null )
        {


            trailRenderers[ activeTrailIndex ].time = timerToLerp;
            
            yield return new WaitForEndOfFrame ( );
        }
        if ( end )
        {
            // transform.parent.parent is the exit here, because the ball was parented to the
            // exit's first child. The exit is hidden, marked inactive and replaced by end
            // particles.
            Singleton<GameManager>.Instance.InactiveObjects.Add ( transform.parent.parent.gameObject );
            transform.parent.parent.gameObject.SetVisible ( false );
            Destroy ( gameObject );
            Singleton<GraphicsManager>.Instance.InstanciateParticle ( transform.parent.parent.position, transform.parent.parent.rotation, Singleton<GraphicsManager>.Instance.EndParticles, 30 );
            Singleton<AudioManager>.Instance.AddSFX ( Singleton<AudioManager>.Instance.ExitCompleteExplode, true );
        }
        else
        {
            Destroy ( gameObject );
        }
    }

    /// <summary>
    /// Wraps into [0, 360): for example, −30 gives 330 and 725 gives 5.
    /// </summary>
    float To360Angle ( float angle )
    {
        while ( angle < 0f )
            angle += 360f;

        while ( angle >= 360 )
            angle -= 360f;

        return angle;
    }

    float SignedAngleBetween ( Vector3 a, Vector3 b, Vector3 n )
    {
        // angle in [0,180]
        float angle = Vector3.Angle ( a, b );
        // For example, with a along x, b along y and n along z, the cross product points along n,
        // giving +90.
        float sign = Mathf.Sign ( Vector3.Dot ( n, Vector3.Cross ( a, b ) ) );

        // angle in [-179,180]
        return angle * sign;
    }

    /// <summary>
    /// Walks backwards so RemoveAt never skips an entry. With a zone given, only matching entries
    /// are removed, whether visible or not. Without one, each non-null visible entry is hidden,
    /// faded and removed, and the rest are left for FixedUpdate. CanRetry and the slow-mo check run
    /// even when nothing is removed.
    /// </summary>
    public void RemoveCurrentTz ( GameObject _tz = null )
    {
        int _count = touchZones.Count;
        while ( _count-->0 )
        {
            if ( _tz != null )
            {
                if ( _tz.GetInstanceID ( ) == touchZones[ _count ].GetInstanceID ( ) )
                {
                    Singleton<GameManager>.Instance.InactiveObjects.Add ( touchZones[ _count ] );
                    touchZones[ _count ].gameObject.GetComponent<PrefabParameters> ( ).FadeOut ( );
                    touchZones[ _count ].SetVisible ( false );
                    touchZones.RemoveAt ( _count );
                }
            }
            else if ( _tz == null && touchZones[ _count ] != null && touchZones[ _count ].IsVisible ( ) )
            {
                Singleton<GameManager>.Instance.InactiveObjects.Add ( touchZones[ _count ] );
                touchZones[ _count ].gameObject.GetComponent<PrefabParameters> ( ).FadeOut ( );
                touchZones[ _count ].SetVisible ( false );
                touchZones.RemoveAt ( _count );
            }
        }
        Singleton<GameManager>.Instance.CanRetry = true;
        Singleton<GameManager>.Instance.CheckSlowMoTZ ( );
    }

    /// <summary>
    /// True if any listed entry is a slow-mo circle, whether or not it is visible.
    /// </summary>
    public bool SlowMoActive ( )
    {
        bool isSlowingDown = false;
        for ( int i = 0; i < touchZones.Count; i++ )
        {
            if ( touchZones[ i ].name == "T_SlowMoTouchZoneCirc" )
            {
                isSlowingDown = true;
                break;
            }
        }
        return isSlowingDown;
    }

    #endregion
    #region runtime	
    /// <summary>
    /// Ages only the active trail, and only while the ball is active and not in a portal transit or
    /// exit.
    /// </summary>
    void Update ( )
    {
        if ( Active && alive )
        {
            if ( lifeTimers[ activeTrailIndex ] != System.Single.NaN )
                lifeTimers[ activeTrailIndex ] += Time.deltaTime;
        }
    }

    void FixedUpdate ( )
    {
        if ( alive && Singleton<GameManager>.Instance.GameMode == GameManager.GameModes.Game )
        {
            // Guards against a missing Rigidbody2D, such as after GotToCenterOfExit removes it.
            if ( GetComponent<Rigidbody2D> ( ) != null )
                vel = GetComponent<Rigidbody2D> ( ).velocity;

            int _count = touchZones.Count;
            // Walks backwards so removals are safe. Slow motion starts only while time runs at
            // normal speed. Null or hidden entries are dropped, and the others are highlighted as
            // rectangles when named T_TouchZone and as circles otherwise.
            while ( _count -- > 0 )
            {
                if ( touchZones[ _count ] != null && touchZones[ _count ].IsVisible ( ) && touchZones[ _count ].name == "T_SlowMoTouchZoneCirc" && Time.timeScale == 1f )
                {
                    Singleton<GameManager>.Instance.InSlowMo ( );
                }
                if ( touchZones[ _count ] == null || !touchZones[ _count ].IsVisible ( ) )
                {
                    touchZones.RemoveAt ( _count );
                    Singleton<GameManager>.Instance.CheckSlowMoTZ ( );
                }
                else
                {
                    if ( touchZones[ _count ].name != "T_TouchZone" )
                    {
                        Singleton<GraphicsManager>.Instance.SetCircTZ ( touchZones[ _count ], true );
                    }
                    else
                    {
                        Singleton<GraphicsManager>.Instance.SetRectTZ ( touchZones[ _count ], true );

                    }
                }
            }

            if ( touchZones.Count == 0 && Active )
            {
                float _velMag = 1f;
                float _stopValue = 0.1f;
                // An active ball outside every zone and trigger dies once its speed reaches 0.1 or
                // lower.
                if ( vel.magnitude <= _stopValue && !isOnTrigger )
                {


                    KillBall ( );
                    Singleton<AudioManager>.Instance.AddSFX ( Singleton<AudioManager>.Instance.BallExplosion, true );
                    Singleton<GraphicsManager>.Instance.InstanciateParticle ( transform.position, transform.rotation, Singleton<GraphicsManager>.Instance.DeathParticles, 10 );


                }
                // Below a speed of 1.1 the opacity follows (speed − 0.1) / 1, so a speed of 0.6
                // gives 0.5. Hints show only if taps are not done and no panel is open.
                if ( vel.magnitude - _stopValue < _velMag && !isOnTrigger )
                {
                    Fade ( ( vel.magnitude - _stopValue ) / _velMag, false );
                    if ( !Singleton<TransitionManager>.Instance.TapsDone && !Singleton<HintManager>.Instance.panelActive )
                    {
                        Singleton<HintManager>.Instance.DisplayFlavor ( true );
                        Singleton<HintManager>.Instance.DisplayHelpOrFlavor ( false );
                    }
                }
            }
            else if ( touchZones.Count > 0 && Active )
            {
                // While any touch zone is overlapped, the ball is kept fully opaque.
                Fade ( 1f, false );
            }
        }
    }
    #endregion
}
