/*
 * Drives a networked enemy that moves on the navmesh, runs a state machine (patrol, pursue,
 * attack, get hit, cooldown, die), sets animator booleans and plays a sound for each state. The
 * peer whose player is closest to the entity runs the state machine in Render. Other peers disable
 * their agent and request state authority when their own player becomes the closest. Networked hp
 * and myState changes are picked up in FixedUpdateNetwork and turned into hit, death and sound
 * RPCs. The Smiler type skips patrolling: it waits stopped until RPC_SetSmilerAttackState gives it
 * a target, then chases and hits that player on a timed loop.
 */
using System.Collections;
using System.Linq;
using Fusion;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Localization;

using TMPro;

using RTLTMPro;

public class Entity : NetworkBehaviour
{
	public EntityType entityName;
	public LocalizedString displayName;
	[SerializeField] LocalizedString quickHelp;
	[SerializeField] GameObject smilerFace;
	public int maximumNumber;

	/// <summary>
	/// Passed to Player.RPC_Hit both by the Attacking state and by the Smiler attack loop.
	/// </summary>
	[Range(0, 100)]
	[SerializeField] float damage;
	/// <summary>
	/// Physics.Linecast hits colliders on these layers, so any such collider between the entity and
	/// a player blocks both sight and hearing of that player.
	/// </summary>
	[SerializeField] LayerMask ignoreLinecast;
	/// <summary>
	/// Cached once into smilerWait in Start, so changing it at runtime has no effect.
	/// </summary>
	[SerializeField] float smilerAttackCooldownTime;

	/// <summary>
	/// The pursuit variants are used whenever CanSeeOrHearAPlayer(true) is called, which happens in
	/// the Pursuiting and Cooldown states.
	/// </summary>
	[Range(0, 100)]
	[SerializeField] float pursuitEyesightDistance;
	/// <summary>
	/// Compared against Vector3.Angle from the entity's forward axis, so it acts as a half-angle in
	/// degrees.
	/// </summary>
	[Range(0, 179)]
	[SerializeField] float pursuitEyesightRadius;
	[Range(0, 100)]
	[SerializeField] float pursuitHearingRange;

	[Range(0, 100)]
	[SerializeField] float eyesightDistance;
	[Range(0, 179)]
	[SerializeField] float eyesightRadius;
	[Range(0, 100)]
	[SerializeField] float hearingRange;
	[SerializeField] float wanderSpeed;
	[SerializeField] float pursuitSpeed;
	/// <summary>
	/// Seconds that pursuit continues with no player seen or heard before the entity switches to
	/// Cooldown.
	/// </summary>
	[SerializeField] float toCooldownTime;
	/// <summary>
	/// Cooldown counts down to -0.5 rather than 0, so the real length is cooldownTime plus half a
	/// second; for example, 3 gives 3.5 seconds.
	/// </summary>
	[SerializeField] float cooldownTime;

	[SerializeField] Animator myAnimator;

	[SerializeField] AudioClip patrolClip;
	[SerializeField] AudioClip pursuitClip;
	[SerializeField] AudioClip attackClip;
	[SerializeField] AudioClip dieClip;
	[SerializeField] AudioClip[] hitClips;
	
	[SerializeField] Transform deathEffect;

	/// <summary>
	/// Besides normal values, -1 marks hp that reached zero and is waiting for RPC_Die, and -2
	/// marks a death already handled.
	/// </summary>
	[Networked] float hp { get; set; }

	enum EntityState { Patrolling, Pursuiting, Attacking, GettingHit, Cooldown, Died }
	NavMeshAgent myAgent;
	[SerializeField] Vector3 target;
	float closestDistance;
	public NetworkObject inViewPlayer;
	AudioSource mySource;
	/// <summary>
	/// Starts empty and is only filled for non-Smiler entities in Start.
	/// </summary>
	Transform[] wanderPoints = new Transform[0];

	[Networked] EntityState myState { get; set; }
	Vector3 nextWanderPoint;
	float cooldownTimer;
	/// <summary>
	/// Set by SetEntityState; Update then fades the current sound out and starts the clip for the
	/// new state.
	/// </summary>
	bool fade;
	[Networked] NetworkBool smilerAttack { get; set; }
	NetworkObject smilerTarget;
	WaitForSeconds smilerWait;
	bool smilerAttackCooldown;
	/// <summary>
	/// A value of -1 means the lose-sight countdown is not running.
	/// </summary>
	float toCooldownTimer = -1f;
	/// <summary>
	/// The first hp change that RPC_hpChanged sees is swallowed without any state change.
	/// </summary>
	bool firstTimeHPChange = true;
	/// <summary>
	/// Prevents a second GiveMeStateAuth coroutine from starting while one is still waiting.
	/// </summary>
	bool stateAuthSwitchCooldown;

	public override void Spawned()
	{
		// FixedUpdateNetwork reads this detector, so it must be set before the first network tick.
		changeDetectorFFS = GetChangeDetector(ChangeDetector.Source.SimulationState);
		changeDetectorFFS.Init(this, ChangeDetector.Source.SimulationState, true);
	}

	void Start()
	{
		myAgent = GetComponent<NavMeshAgent>();
		
		target = Vector3.zero;

		if (entityName != EntityType.Smiler)
		{
			mySource = GetComponent<AudioSource>();
			
			// Wander points are the children of the object tagged "WanderPoints", stored in child
			// order.
			wanderPoints = new Transform[GameObject.FindWithTag("WanderPoints").transform.childCount];
			
			for (int i = 0; i < GameObject.FindWithTag("WanderPoints").transform.childCount; i++)
			{ wanderPoints[i] = GameObject.FindWithTag("WanderPoints").transform.GetChild(i); }
			
			SetEntityState(EntityState.Patrolling);
			
			return;
		}

		// A Smiler stays hidden and stopped until RPC_SetSmilerAttackState turns it on.
		smilerFace.SetActive(false);
		smilerWait = new WaitForSeconds(smilerAttackCooldownTime);
		myAgent.isStopped = true;
	}

	#region Smiler!!!
	[Rpc(RpcSources.All, RpcTargets.All)]
	public void RPC_SetSmilerAttackState(NetworkObject targetPlayer, bool attack)
	{
		smilerFace.SetActive(attack);

		smilerAttack = attack;
		smilerTarget = targetPlayer;

		if (targetPlayer.HasInputAuthority)
		{
			if (attack)
			{
				// The Pursuit eye state is only re-entered if it is not already playing with the
				// "Scared" animation.
				if (targetPlayer.gameObject.GetComponent<Eye>().currentState != EyeState.Pursuit ||
				    !UIStuff.eyeAnimator.GetCurrentAnimatorStateInfo(0).IsName("Scared"))
				{ targetPlayer.gameObject.GetComponent<Eye>().Be(EyeState.Pursuit); }
				
				myAgent.isStopped = false;
				
				UIStuff.actionText.text = quickHelp.GetLocalizedString();
			}
			else
			{
				targetPlayer.gameObject.GetComponent<Eye>().Be(EyeState.Normal);
				
				myAgent.isStopped = true;
				
				UIStuff.actionText.text = "";
			}
		}
		else
		{
			CommonVars.ourPlayer.gameObject.GetComponent<Eye>().Be(EyeState.Normal);
		}
	}

	/// <summary>
	/// Hits the target while it is within 2.05 units and the attack is on, waits smilerWait, then
	/// restarts itself. The chain ends on the first pass that finds the target out of range or the
	/// attack off. smilerAttackCooldown keeps Render from starting another chain during the wait.
	/// </summary>
	IEnumerator SmilerAttackIfClose()
	{
		if (myAgent.remainingDistance < 2.05f && smilerAttack)
		{
			smilerTarget.gameObject.GetComponent<Player>().RPC_Hit(damage, transform.position);
			
			smilerAttackCooldown = true;
			
			yield return smilerWait;
			
			smilerAttackCooldown = false;
			
			StartCoroutine(SmilerAttackIfClose());
		}
	}
	#endregion

	/// <summary>
	/// The full state change happens only when the closest player shares the local player's state
	/// authority; on other peers only the animator is updated.
	/// </summary>
	void SetEntityState(EntityState toWhat)
	{
		if (ClosestPlayer().StateAuthority == CommonVars.ourPlayer.Object.StateAuthority)
		{
			myState = toWhat;

			fade = true;

			switch (toWhat)
			{
				case EntityState.Patrolling:
					myAgent.speed = wanderSpeed;
					if (inViewPlayer) { inViewPlayer.gameObject.GetComponent<Eye>().Be(EyeState.Normal); }
					// Random.Range with ints excludes the upper bound, so any index from 0 to
					// Length-1 can be chosen.
					target = wanderPoints[Random.Range(0, wanderPoints.Length)].position;
					if (myAgent.enabled) { myAgent.isStopped = false; }
					myAnimator.SetBool("Walking", true);
					myAnimator.SetBool("Pursuing", false);
					myAnimator.SetBool("Attack", false);
					myAnimator.SetBool("Taunt", false);
					break;
				case EntityState.Pursuiting:
					UIStuff.actionText.text = quickHelp.GetLocalizedString();
					myAgent.speed = pursuitSpeed;
					if (inViewPlayer)
					{
						if (inViewPlayer.gameObject.GetComponent<Eye>().currentState != EyeState.Pursuit ||
						    !UIStuff.eyeAnimator.GetCurrentAnimatorStateInfo(0).IsName("Scared"))
						{ inViewPlayer.gameObject.GetComponent<Eye>().Be(EyeState.Pursuit); }
					}
					// With no player in view, the previous target is kept.
					if (inViewPlayer) { target = inViewPlayer.transform.position; }
					myAgent.SetDestination(target);
					myAgent.isStopped = false;
					myAnimator.SetBool("Walking", false);
					myAnimator.SetBool("Pursuing", true);
					myAnimator.SetBool("Attack", false);
					myAnimator.SetBool("Taunt", false);
					break;
				case EntityState.Attacking:
					myAgent.isStopped = true;
					if (inViewPlayer)
					{
						// No hit is sent while the player's damageCooldown is set, but the attack
						// animation still plays.
						if (!inViewPlayer.gameObject.GetComponent<Player>().damageCooldown)
						{ inViewPlayer.gameObject.GetComponent<Player>().RPC_Hit(damage, transform.position); }

						myAnimator.SetBool("Walking", false);
						myAnimator.SetBool("Pursuing", true);
						myAnimator.SetBool("Attack", true);
						myAnimator.SetBool("Taunt", false);
					}
					else
					{
						// myState already holds Attacking at this point, so with no player in view
						// this always falls back to Patrolling.
						if (myState != EntityState.Patrolling) { SetEntityState(EntityState.Patrolling); }
					}
					break;
				case EntityState.GettingHit:
					myAgent.isStopped = true;
					myAnimator.SetBool("Walking", false);
					myAnimator.SetBool("Pursuing", true);
					myAnimator.SetBool("Attack", false);
					myAnimator.SetBool("Taunt", false);
					myAnimator.SetTrigger("Getting Hit");
					break;
				case EntityState.Cooldown:
					UIStuff.actionText.text = "";
					cooldownTimer = cooldownTime;
					inViewPlayer.gameObject.GetComponent<Eye>().Be(EyeState.Cooldown);
					myAgent.speed = wanderSpeed;
					myAgent.SetDestination(target);
					myAgent.isStopped = false;
					myAnimator.SetBool("Walking", true);
					myAnimator.SetBool("Pursuing", false);
					myAnimator.SetBool("Attack", false);
					myAnimator.SetBool("Taunt", false);
					break;
				case EntityState.Died:
					
					if (inViewPlayer) { inViewPlayer.gameObject.GetComponent<Eye>().Be(EyeState.Normal); }
					
					myAgent.isStopped = true;
					// Root motion is enabled so the death animation can move the body.
					myAnimator.applyRootMotion = true;
					myAnimator.SetBool("Walking", false);
					myAnimator.SetBool("Pursuing", false);
					myAnimator.SetBool("Attack", false);
					myAnimator.SetBool("Taunt", false);
					myAnimator.SetTrigger("Die");
					
					break;
			}
		}
		else
		{
			// Peers without authority only mirror the animation for the requested state.
			switch (toWhat)
			{
				case EntityState.Patrolling:
					myAnimator.SetBool("Walking", true);
					myAnimator.SetBool("Pursuing", false);
					myAnimator.SetBool("Attack", false);
					myAnimator.SetBool("Taunt", false);
					break;
				case EntityState.Pursuiting:
					myAnimator.SetBool("Walking", false);
					myAnimator.SetBool("Pursuing", true);
					myAnimator.SetBool("Attack", false);
					myAnimator.SetBool("Taunt", false);
					break;
				case EntityState.Attacking:
					myAnimator.SetBool("Walking", false);
					myAnimator.SetBool("Pursuing", true);
					myAnimator.SetBool("Attack", true);
					myAnimator.SetBool("Taunt", false);
					break;
				case EntityState.GettingHit:
					myAnimator.SetBool("Walking", false);
					myAnimator.SetBool("Pursuing", true);
					myAnimator.SetBool("Attack", false);
					myAnimator.SetBool("Taunt", false);
					myAnimator.SetTrigger("Getting Hit");
					break;
				case EntityState.Cooldown:
					myAnimator.SetBool("Walking", true);
					myAnimator.SetBool("Pursuing", false);
					myAnimator.SetBool("Attack", false);
					myAnimator.SetBool("Taunt", false);
					break;
				case EntityState.Died:
					myAnimator.applyRootMotion = true;
					myAnimator.SetBool("Walking", false);
					myAnimator.SetBool("Pursuing", false);
					myAnimator.SetBool("Attack", false);
					myAnimator.SetBool("Taunt", false);
					myAnimator.SetTrigger("Die");
					break;
			}
		}
	}
	
	void Update()
	{
		// mySource is only assigned for non-Smiler entities, so a Smiler returns here before
		// touching it.
		if (!fade || entityName == EntityType.Smiler) { return; }
		
		// Volume drops by one unit per second, so a sound at full volume takes about a second to
		// fade before the swap.
		if (mySource.volume > 0)
		{ mySource.volume -= Time.deltaTime; }
		else
		{
			// The clip is chosen from myState at the moment the fade ends, not at the moment fade
			// was set.
			switch (myState)
			{
				case EntityState.Patrolling:
					mySource.clip = patrolClip;
					mySource.loop = true;
					break;
				case EntityState.Pursuiting:
					mySource.clip = pursuitClip;
					mySource.loop = true;
					break;
				case EntityState.Attacking:
					mySource.clip = attackClip;
					mySource.loop = false;
					break;
				case EntityState.GettingHit:
					mySource.clip = hitClips[Random.Range(0, hitClips.Length)];
					mySource.loop = false;
					break;
				case EntityState.Cooldown:
					mySource.clip = patrolClip;
					mySource.loop = true;
					break;
				case EntityState.Died:
					mySource.clip = dieClip;
					mySource.loop = false;
					break;
			}
					
			mySource.volume = 1f;
			mySource.Play();
			
			fade = false;
		}
	}

	#region HP Changes
	[Rpc(RpcSources.All, RpcTargets.All)]
	void RPC_Die()
	{
		// -2 stops FixedUpdateNetwork from calling RPC_hpChanged again and stops Render from
		// calling RPC_Die again.
		hp = -2f;
		
		// The effect is detached so it stays in the scene after the entity is despawned.
		deathEffect.SetParent(null);
		deathEffect.gameObject.SetActive(true);
		
		StartCoroutine(DieAfter5Seconds());
	}
	
	public IEnumerator DieAfter5Seconds()
	{
		yield return new WaitForSeconds(5f);

		// Only the input-authority peer spawns chips, one unit below the entity; every peer then
		// calls Despawn.
		if (HasInputAuthority)
		{ FindObjectOfType<ObjectSpawner>().SpawnEntityChips(new Vector3(transform.position.x,
			transform.position.y - 1f, transform.position.z)); }
		
		CommonVars.netRunner.Despawn(Object);
	}
	#endregion
	
	#region Entity State Sync

	ChangeDetector changeDetectorFFS;
	
	public override void FixedUpdateNetwork()
	{
		// Each tick walks the networked properties that changed, by name.
		foreach (var change in changeDetectorFFS.DetectChanges(this))
		{
			switch (change)
			{
				case nameof(hp):
					// The -2 written by RPC_Die is excluded so a finished death is not handled
					// again.
					if (hp != -2f) { RPC_hpChanged(); }
					break;
				case nameof(myState):
					RPC_SetEntitySound(myState);
					break;
			}
		}
	}

	[Rpc(RpcSources.All, RpcTargets.All)]
	void RPC_SetEntitySound(EntityState what)
	{
		switch (what)
		{
			case EntityState.Patrolling:
				mySource.clip = patrolClip;
				mySource.loop = true;
				break;
			case EntityState.Pursuiting:
				mySource.clip = pursuitClip;
				mySource.loop = true;
				break;
			case EntityState.Attacking:
				mySource.clip = attackClip;
				mySource.loop = false;
				break;
			case EntityState.GettingHit:
				mySource.clip = hitClips[Random.Range(0, hitClips.Length)];
				mySource.loop = false;
				break;
			case EntityState.Cooldown:
				mySource.clip = patrolClip;
				mySource.loop = true;
				break;
			case EntityState.Died:
				mySource.clip = dieClip;
				mySource.loop = false;
				break;
		}
					
		mySource.Play();
	}
	
	#endregion

	public override void Render()
	{
		if (entityName != EntityType.Smiler)
		{
			// hp of -1 means it reached zero; only the state-authority peer fires RPC_Die, and
			// every peer stops running the AI.
			if (hp == -1f) { if (Object.HasStateAuthority) { RPC_Die(); } return; }
			if (hp <= 0f) { return; }
			
			// The AI runs here only if the closest player has the same state authority as this
			// entity.
			if (ClosestPlayer().StateAuthority == Object.StateAuthority)
			{
				if(!myAgent.enabled) { myAgent.enabled = true; }
				
				switch (myState)
				{
					case EntityState.Patrolling:

						if (!myAnimator.GetCurrentAnimatorStateInfo(0).IsName("Walking"))
						{
							myAnimator.SetBool("Walking", true);
							myAnimator.SetBool("Pursuing", false);
							myAnimator.SetBool("Attack", false);
							myAnimator.SetBool("Taunt", false);
						}

						// Counts as arriving within 2.05 units, but a distance of exactly 0, which
						// the agent can report before a path exists, is ignored.
						if (myAgent.remainingDistance < 2.05f && myAgent.remainingDistance != 0)
						{
							// Repeats until the pick differs from the current target, so
							// patrolling needs at least two wander points at different positions
							// or this loop never exits.
							do { nextWanderPoint = wanderPoints[Random.Range(0, wanderPoints.Length)].position; }
							while (target == nextWanderPoint);
							target = nextWanderPoint;
							myAgent.SetDestination(target);
						}
						
						if (CanSeeOrHearAPlayer(false)) { SetEntityState(EntityState.Pursuiting); }
						myAgent.SetDestination(target);
						
						break;

					case EntityState.Pursuiting:

						if (!myAnimator.GetCurrentAnimatorStateInfo(0).IsName("Running"))
						{
							myAnimator.SetBool("Walking", false);
							myAnimator.SetBool("Pursuing", true);
							myAnimator.SetBool("Attack", false);
							myAnimator.SetBool("Taunt", false);
						}

						if (inViewPlayer) { target = inViewPlayer.transform.position; }
						else { if (myState != EntityState.Patrolling) SetEntityState(EntityState.Patrolling); }

						if (myAgent.remainingDistance != Mathf.Infinity)
						{ myAgent.speed = pursuitSpeed + (myAgent.remainingDistance * 0.25f); }

						myAgent.SetDestination(target);

						// With toCooldownTime 2, the timer starts at 2 and loses deltaTime each
						// frame the player stays undetected. Once it reaches zero the entity
						// enters Cooldown. Any detection resets the timer to -1.
						if (!CanSeeOrHearAPlayer(true))
						{
							if (toCooldownTimer == -1f) {toCooldownTimer = toCooldownTime;}
							if (toCooldownTimer > 0)
							{ toCooldownTimer -= Time.deltaTime; }
							else
							{
								SetEntityState(EntityState.Cooldown);
								toCooldownTimer = -1;
							}
						}
						else { toCooldownTimer = -1f; }

						if (Vector3.Distance(transform.position, target) < 2.05f)
						{ SetEntityState(EntityState.Attacking); }

						break;

					// Pursuit resumes once the animator reaches its "Attack Cooldown" state.
					case EntityState.Attacking:
						if (myAnimator.GetCurrentAnimatorStateInfo(0).IsName("Attack Cooldown"))
						{ SetEntityState(EntityState.Pursuiting); }
						break;

					case EntityState.GettingHit:
						if (myAnimator.GetCurrentAnimatorStateInfo(0).IsName("Running"))
						{ SetEntityState(EntityState.Pursuiting); }
						break;
					
					case EntityState.Cooldown:
						// Walks toward the last known target; seeing or hearing a player restarts
						// pursuit, and once the timer runs out the entity patrols again.
						if (myAgent.remainingDistance > 2.05f)
						{
							if (!myAnimator.GetCurrentAnimatorStateInfo(0).IsName("Walking"))
							{ myAnimator.SetBool("Walking", true); }
						}
						myAgent.SetDestination(target);
						if (CanSeeOrHearAPlayer(true)) { SetEntityState(EntityState.Pursuiting); }
						if (cooldownTimer > -0.5) { cooldownTimer -= Time.deltaTime; }
						else if (myState != EntityState.Patrolling) { SetEntityState(EntityState.Patrolling);}
						if (myAgent.remainingDistance < 2.05f)
						{ if (myAnimator.GetCurrentAnimatorStateInfo(0).IsName("Walking")) { myAnimator.SetBool("Walking", false); } }
						break;
				}
			}
			else
			{
				// On a peer that does not run the AI, the local player's eye is reset if it was
				// the one in view, and the agent is disabled so this peer does not steer the
				// entity.
				if (myAgent)
				{
					if(ClosestPlayer() == CommonVars.ourPlayer.Object && !stateAuthSwitchCooldown)
					{ StartCoroutine(GiveMeStateAuth()); }

					if (inViewPlayer == CommonVars.ourPlayer.Object)
					{
						if (CommonVars.ourPlayer.gameObject.GetComponent<Eye>().currentState != EyeState.Normal)
						{
							CommonVars.ourPlayer.gameObject.GetComponent<Eye>().Be(EyeState.Normal);
							inViewPlayer = null;
						}
					}

					if (myAgent.enabled)
					{
						if (myAgent.isStopped == false) { myAgent.isStopped = true; }
						myAgent.enabled = false;
					}
				}
			}
		}
		else
		{
			// A Smiler is driven only on the target player's peer, which takes state authority and
			// gives input authority to that player's ref.
			if (smilerAttack)
			{
				if (smilerTarget.HasInputAuthority)
				{
					if (!myAgent.enabled) { myAgent.enabled = true; }
					
					if (!Object.HasStateAuthority)
					{
						Object.RequestStateAuthority();
						Object.AssignInputAuthority(smilerTarget.GetComponent<Player>().myRef);
					}

					target = smilerTarget.transform.position;
					
					if (myAgent.remainingDistance != Mathf.Infinity)
					{ myAgent.speed = pursuitSpeed + (myAgent.remainingDistance * 0.25f); }

					myAgent.SetDestination(target);
					
					if (myAgent.remainingDistance < 2.05f && !smilerAttackCooldown)
					{ StartCoroutine(SmilerAttackIfClose()); }
				}
				else
				{
					if (myAgent && myAgent.enabled)
					{
						if (myAgent.isStopped == false) { myAgent.isStopped = true; }
						myAgent.enabled = false;
					}
				}
			}
		}
	}

	IEnumerator GiveMeStateAuth()
	{
		stateAuthSwitchCooldown = true;
		
		Object.RequestStateAuthority();
		
		yield return CommonVars.oneSec;
		
		SetEntityState(EntityState.Patrolling);

		stateAuthSwitchCooldown = false;
	}

	void OnDrawGizmosSelected()
	{
		if (entityName == EntityType.Smiler) return;
		
		Gizmos.color = Color.magenta;

		Gizmos.matrix = Matrix4x4.TRS(transform.position, transform.rotation, transform.localScale);

		Gizmos.DrawFrustum(Vector3.zero, eyesightRadius, eyesightDistance, 0, 1);

		Gizmos.color = Color.black;

		Gizmos.DrawWireSphere(Vector3.zero, hearingRange);
	}

	NetworkObject ClosestPlayer()
	{
		closestDistance = Mathf.Infinity;
		
		NetworkObject closestPlayer = Object;
		
		for (int i = 0; i < CommonVars.playersParent.childCount; i++)
		{
			if (Vector3.Distance(transform.position, CommonVars.playersParent.GetChild(i).position) < closestDistance &&
			    CommonVars.playersParent.GetChild(i).GetComponent<Player>().gameStarted)
			{
				closestDistance = Vector3.Distance(transform.position, CommonVars.playersParent.GetChild(i).position);
				closestPlayer = CommonVars.playersParent.GetChild(i).gameObject.GetComponent<NetworkObject>();
			}
		}
		
		return closestPlayer;
	}

	bool CanSeeOrHearAPlayer(bool inPursuit)
	{
		for (int i = 0; i < CommonVars.playersParent.childCount; i++)
		{
			if (!Physics.Linecast(transform.position, CommonVars.playersParent.GetChild(i).position, ignoreLinecast))
			{
				if (Vector3.Distance(transform.position, CommonVars.playersParent.GetChild(i).position) <
				    (inPursuit ? pursuitHearingRange : hearingRange))
				{
					
					// When hearing switches to a different player, the previous one's eye is reset
					// to Normal.
					if (inViewPlayer && inViewPlayer !=
					    CommonVars.playersParent.GetChild(i).GetComponent<NetworkObject>())
					{ inViewPlayer.gameObject.GetComponent<Eye>().Be(EyeState.Normal); }
					
					inViewPlayer = CommonVars.playersParent.GetChild(i).GetComponent<NetworkObject>();
					return true;
				}

				if (Vector3.Distance(transform.position, CommonVars.playersParent.GetChild(i).position) <
				    (inPursuit ? pursuitEyesightDistance : eyesightDistance))
				{
					if (Vector3.Angle(CommonVars.playersParent.GetChild(i).position - transform.position,
						    transform.forward) <
					    (inPursuit ? pursuitEyesightRadius : eyesightRadius))
					{
						inViewPlayer = CommonVars.playersParent.GetChild(i).GetComponent<NetworkObject>();
						return true;
					}
				}
			}
		}
		return false;
	}
	
	#region HP Change
	[Rpc(RpcSources.All, RpcTargets.All)]
	public void RPC_Hit(int damage, NetworkObject whoHitMe)
	{
		if (entityName != EntityType.Smiler)
		{ hp -= damage; }
	}
	
	[Rpc(RpcSources.All, RpcTargets.All)]
	public void RPC_hpChanged()
	{
		if (!firstTimeHPChange)
		{
			if (hp <= 0) 
			{
				hp = -1;
				SetEntityState(EntityState.Died);
			}
			else { SetEntityState(EntityState.GettingHit); }
		}
		else { firstTimeHPChange = false; }
	}
	#endregion
}
