/*
 * Moves a small figure between path points in its parent's local space, switching between timed
 * flights and welding stops, and can send it flying off to be returned to a cache. Update moves
 * localPosition toward target only while idle is false. On arrival, decideOnNextStep sets idle and
 * starts coroutines that pick the next point from MonkeyNauts.ActiveInstance and aim TargetLooker
 * at it. Looker targets are world points, made by adding the parent's world position to local
 * ones. EjectFromShip and SolongAndThanksForTheFish put it in a fly-off mode that ends with
 * returnSingleMonkeyToCache.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(TargetLooker))]
public class MonkeyNaut : MonoBehaviour
{
    public ParticleSystem thruster;
    public ParticleSystem welder;
    public ParticleSystem jets;
    public ParticleSystem stopper;

    public AudioClip thrusterSound;
    public AudioClip[] welderSounds;
    public AudioClip[] chatterSounds;

    private TargetLooker looker;

    /// <summary>
    /// Destination in the parent's local space, compared against transform.localPosition.
    /// </summary>
    private Vector3 target = Vector3.zero;
    private     float speed = 2f;
    private float maxSpeed = 6f;
    private float minSpeed = 0.5f;
    /// <summary>
    /// While true, Update does not move the figure; the move coroutine clears it only after the
    /// thruster and speed are set up.
    /// </summary>
    private bool idle = true;
	
	public bool isEjectMonkey;
	public bool isGoodByeMonkey;

    private void Awake()
    {
        looker = GetComponent<TargetLooker>();
    }

    private void OnEnable()
    {
        // Hides all four effects so an instance reused from the cache starts with none of them
        // showing.
        thruster.gameObject.SetActive(false);
        welder.gameObject.SetActive(false);
        jets.gameObject.SetActive(false);
        stopper.gameObject.SetActive(false);
    }

    private void Update()
    {
        if (!idle)
        {
            // decideOnNextStep sets idle, so an arriving figure runs this branch once rather than
            // on every frame. Eject figures never pick a new step here.
            if (Vector3.Distance(transform.localPosition, target) < 1f)
            {
				if (!isEjectMonkey)
					decideOnNextStep();
            }
            else
            {
				if (isEjectMonkey == true)
				{
					// Speed decays by 2% per frame; from 30 it drops below 1 after about 169
					// frames, and from 120 after about 237.
					speed *= 0.98f;
					if (speed < 1)
					{
						// Spawns an impact effect at the current spot, hands the figure back to
						// the cache and returns so it is not moved again.
						ImpactFx.Create(transform.parent ,
				                transform.localPosition ,
				                false);
						MonkeyNauts.ActiveInstance.returnSingleMonkeyToCache(this);
                        return;
					}
				}
				
				transform.localPosition = Vector3.MoveTowards(transform.localPosition, target, Time.deltaTime * speed);
            }
        }
    }
	
	public void SolongAndThanksForTheFish()
	{
		// At 50 to 100 units per second, a point 5000 units away takes 50 to 100 seconds to reach,
		// so the 5-second Remove returns the figure first. StopAllCoroutines keeps a pending move
		// or weld from resetting target or idle.
		speed = UnityEngine.Random.Range(50f, 100f);
		isGoodByeMonkey = true;
		idle = false;
        welder.gameObject.SetActive(false);
        thruster.gameObject.SetActive(false);
        jets.gameObject.SetActive(true);
		target = transform.localPosition + UnityEngine.Random.onUnitSphere * 5000f;
		looker.SetTarget(target + transform.parent.position);
		
		StopAllCoroutines();
		StartCoroutine(Remove(5));
	}
	
	private IEnumerator Remove(float delay)
	{
		yield return new WaitForSeconds(delay);
		MonkeyNauts.ActiveInstance.returnSingleMonkeyToCache(this);
	}
	
	public void EjectFromShip()
	{
		speed = UnityEngine.Random.Range(30f, 120f);
		isEjectMonkey = true;
        welder.gameObject.SetActive(false);
        jets.gameObject.SetActive(true);
        // A point 200 units up in local space; the decay in Update usually ends the flight before
        // it gets there.
        target = transform.localPosition + new Vector3(0, 200, 0);
		idle = false;
	}

    public void decideOnNextStep()
    {
        idle = true;
        // Switching off and then on re-enables the stopper object even if it was already active.
        stopper.gameObject.SetActive(false);
        stopper.gameObject.SetActive(true);

        // Even odds of moving or welding, each after 2 to 5 seconds; chatter has an independent
        // 20% chance.
        if (UnityEngine.Random.Range(0f, 1f) < 0.5f)
            StartCoroutine(moveToNextTarget(UnityEngine.Random.Range(2f, 5f)));
        else
            StartCoroutine(doWeldStuff(UnityEngine.Random.Range(2f, 5f)                    )               );

        if (UnityEngine.Random.Range(0f, 1f) < 0.2f)
            StartCoroutine(chatter(UnityEngine.Random.Range(3f, 5f)));
    }

    private Vector3 lowerPos(Vector3 original)
    {
        // Caps local y at 0, so a move never aims the figure above that height.
        return new Vector3(original.x, Mathf.Min(0, original.y), original.z);
    }

    private IEnumerator moveToNextTarget(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);

        target = MonkeyNauts.ActiveInstance.GetNextPathPoint(transform.localPosition);
        looker.SetTarget(lowerPos(target) + transform.parent.position);
        welder.gameObject.SetActive(false);
        thruster.gameObject.SetActive(false);
        speed = UnityEngine.Random.Range(minSpeed, maxSpeed);
        // Thruster particles are launched at twice the flight speed.
        thruster.startSpeed = speed * 2f;
        thruster.gameObject.SetActive(true);
        Soundman.ActiveInstance.PlayBattleSound(thrusterSound, UnityEngine.Random.Range(0f, 0.5f), 0.5f, 1.5f, false);
        idle = false;
    }

    private IEnumerator chatter(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        // The int overload of Random.Range excludes the upper bound, so the index stays inside the
        // array.
        Soundman.ActiveInstance.PlayBattleSound(chatterSounds[UnityEngine.Random.Range(0, chatterSounds.Length)], UnityEngine.Random.Range(0f, 0.3f), 0.5f, 1.5f, false);
    }

    private IEnumerator doWeldStuff(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        // Welding changes target but leaves idle set, so the figure only turns toward the point
        // and does not fly there.
        target = MonkeyNauts.ActiveInstance.GetNextPathPoint(transform.localPosition);
        looker.SetTarget(target + transform.parent.position);
        welder.gameObject.SetActive(false);

        // Polled once per frame until TargetLooker reports that the turn has finished.
        while (!looker.HasFinished)
        {
            yield return new WaitForEndOfFrame();
        }

        welder.gameObject.SetActive(true);
        Soundman.ActiveInstance.PlayBattleSound(welderSounds[UnityEngine.Random.Range(0, welderSounds.Length)], UnityEngine.Random.Range(0f, 0.3f), 0.5f, 1.5f, false);
        decideOnNextStep();
    }
}
