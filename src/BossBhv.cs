/*
 * Drives a level boss from the board's turn counter. Each frame, Update works out the turns left
 * until the next attack, plays a ready pose one turn ahead, then plays an attack. When the
 * animator reaches Attack2, that attack swaps one random board cube for an obstacle. SetProgress
 * and Damage are called from BossManager as objective cubes are collected; they move the health
 * bar, the percentage text and the animator's HP float. Win flags for either side stop further
 * damage reactions, and the SFX flags keep each win sound to a single play.
 */
using UnityEngine;

public class BossBhv : MonoBehaviour
{
	public int LevelId;
	public float BossScale;
	public bool FlipX;
	public Vector3 PositionOffset;
	public int AttackFrequency;
	public CubeType[] Obstacles;
	
	protected virtual void Start()
	{
		animator = transform.Find("Anim").GetComponent<Animator>();
		healthBar = transform.Find("Health Bar").Find("HP Bar").GetComponent<Sprite9Slice>();
		// The bar starts empty and the text at its 1 % floor, matching the clamp in SetProgress
		// and the state Reset restores.
		healthBar.Width = 0;
		healthBar.Commit();
		healthText = transform.GetComponentInChildren<TextMesh>();
		healthText.text = "1 %";
	}
	
	protected virtual void Update()
	{
		var board = GameScenes.GameSceneManager.boardManager;
        if (!board.IsBoardReady())
        {
            return;
        }
		// maxTurn is taken once, on the first frame the board is ready, as the turn budget; until
		// then TurnsUntilAttack returns AttackFrequency.
		if (maxTurn == 0) {
			maxTurn = (int)board.GameConstraint;
		}
		
		// Attack and ReadyAttack test the current state by name, so decisions wait until layer 0
		// has finished any transition.
		if (animator.IsInTransition(0))
			return;
		
		
		var gameState = board.GetCurrentGameState();
		if (gameState == Match3Flow.GameState.WaitForUserInput)
		{
			var turnsUntilAttack = TurnsUntilAttack();
			if (turnsUntilAttack == 1 && ! readyToAttack)
			{
				ReadyAttack();
			}
			else if (turnsUntilAttack == 0 && ! didAttacked)
			{
				Attack();
				// Clearing this after Attack means the next attack only animates if ReadyAttack
				// succeeds again one turn before it.
				isPassReadyToAttackState = false;
			}
			else if (turnsUntilAttack > 1)
			{
				// Once the cycle is more than one turn away from an attack, both flags rearm for
				// the next cycle.
				readyToAttack = false;
				didAttacked = false;
			}
		}
		checkAttackStatus();
		
		// The boss wins when the remaining turns reach 0 while the objective is still not cleared.
		var bossWonLevel = ! board.ObjectiveCleared() && board.GameConstraint == 0;
		if (! bossWon && bossWonLevel)
		{
			bossWon = true;
			animator.SetTrigger("Win");
			if (!isPlayBossWinSFX) {
				AudioManager.inst.PlaySound(5001);
				isPlayBossWinSFX = true;
			}
		}
	}
	
	public virtual void Attack()
	{
		var st = animator.GetCurrentAnimatorStateInfo(0);
		if (!(st.IsName("ReadyAttack") || st.IsName("idle1") || st.IsName("idle2") || st.IsName("idle3")))
			return;
		didAttacked = true;
		readyToAttack = false;
		isAttackDone = false;
		// The flags are set even when the ready pose was never reached, so that turn's attack is
		// spent without animation or sound.
		if (!isPassReadyToAttackState)
			return;
		animator.CrossFade("Attack", 0);
		AudioManager.inst.PlaySound(5006);
	}
	
	public virtual void ReadyAttack()
	{
		var st = animator.GetCurrentAnimatorStateInfo(0);
		if (!(st.IsName("idle1") || st.IsName("idle2") || st.IsName("idle3")))
			return;
		readyToAttack = true;
		animator.SetTrigger("ReadyAttack");
		AudioManager.inst.PlaySound(5005);
		isPassReadyToAttackState = true;
	}
	
	public virtual void Damage()
	{
		if (bossWon || playerWon)		return;
		// No damage reaction plays while Attack2 is running.
		if (IsPlayAttackAnimation())	return;
		
		animator.SetTrigger("Damaged");
		AudioManager.inst.PlaySound(5004);
		// Clearing didAttacked lets Update call Attack again while TurnsUntilAttack is still 0.
		didAttacked = false;
	}
	
	public virtual void SetProgress(float percent)
	{
		// 175 is the full bar width; e.g. percent 0.5 gives width 87.5, text "50 %" and an
		// animator HP float of 50.
		healthBar.Width = percent * 175;
		if (healthBar.Width > 175)
			healthBar.Width = 175;
		healthBar.Commit();
		
		percent *= 100;
		// The text is clamped to 1..100; reaching 100 marks the player as winner, which stops
		// further Damage reactions.
		if (percent <= 1)
		{
			percent = 1;
		}
		else if (percent >= 100)
		{
			percent = 100; 
			playerWon = true;
			if (!isPlayPlayerWinSFX) {
				AudioManager.inst.PlaySound(5003);
				isPlayPlayerWinSFX = true;
			}
		}
		healthText.text = (int)System.Math.Round(percent, 0) + " %";
		
		var animPercent = 100 - percent;
		animator.SetFloat("HP", animPercent);
		// The hit sound plays unless the HP float is 0, that is, unless percent has reached 100.
		if (animPercent >= 0.01)
			AudioManager.inst.PlaySound(5007);
	}
	
	public virtual void Reset()
	{
		// Returns to the start state; maxTurn and the one-shot win sound flags are kept.
		bossWon = false;
		playerWon = false;
		readyToAttack = false;
		didAttacked = false;
		animator.CrossFade("idle1", 0);
		healthBar.Width = 0;
		healthBar.Commit();
		healthText.text = "1 %";
		animator.SetFloat("HP", 100);
	}
	
	#region attack
	public int TurnsUntilAttack()
	{
		if (maxTurn == 0)
		{
			return AttackFrequency;
		}
		
		var board = GameScenes.GameSceneManager.boardManager;
        if (!board.IsBoardReady())
        {
            return AttackFrequency;
        }
		// turnCount is the 1-based turn being played. Example with maxTurn 20 and AttackFrequency
		// 3: constraint 20 gives turn 1 and returns 2; constraint 19 returns 1 (ready pose);
		// constraint 18 gives turn 3, remainder 0, so it returns 0 (attack).
		var turnCount = maxTurn + 1 - (int)board.GameConstraint;
		var remainder = turnCount % AttackFrequency;
		if (remainder == 0)
			return 0;
		
		return AttackFrequency - remainder;
	}
	
	public void SetupNewMaxTurn(int addNewConstraint)
	{
		// Raising maxTurn by the same amount the board's constraint grows keeps turnCount, and so
		// the attack cycle, unchanged; the win flags are cleared so play continues.
		maxTurn += addNewConstraint;
		resetWhenAddNewConstraint();
	}
	
	private void resetWhenAddNewConstraint()
	{
		bossWon = false;
		playerWon = false;
		animator.CrossFade("idle_sort", 0);
	}
	
	public bool IsAttacking()
	{
		return ((TurnsUntilAttack() == 0) && ! didAttacked);
	}
	
	public bool IsPlayAttackAnimation()
	{
		return animator.GetCurrentAnimatorStateInfo(0).IsName("Attack2");
	}
	
	private void checkAttackStatus()
	{
		if (didAttacked) {
			// The obstacle swap happens once per attack, when the animator reaches Attack2;
			// isAttackDone is cleared again by the next Attack.
			if (animator.GetCurrentAnimatorStateInfo(0).IsName("Attack2") && ! isAttackDone) {
				var board = GameScenes.GameSceneManager.boardManager;
				board.ReplaceRandomCubeWithObstacle();
				isAttackDone = true;
			}
		}
	}
	#endregion attack
	
	protected Animator animator;
	protected Sprite9Slice healthBar;
	protected TextMesh healthText;
	
	protected bool bossWon;
	protected bool playerWon;
	protected int maxTurn;
	
	protected bool readyToAttack;
	protected bool didAttacked;
	
	private bool isAttackDone;
	
	private bool isPlayPlayerWinSFX;
	private bool isPlayBossWinSFX;
	private bool isPassReadyToAttackState;
}
