/*
 * Returns a pooled cube's visuals to a neutral state each time the pool spawns or despawns it. A
 * reused object therefore shows none of its previous scale, tint, shine or possessed sprite.
 */
using UnityEngine;

public class CubeBehaviour : MonoBehaviour
{
	#region Unity events
	private Animator animator;
	private SpriteRenderer spriteRenderer;
	private SpriteRenderer eyes;
	private Transform shiningEffect;
	private Transform possessedSprite;
	
	private void Start()
	{
		animator = this.GetComponentInChildren<Animator>();
		if (transform.Find("Anim/Sprite") != null) {
			spriteRenderer = transform.Find("Anim/Sprite").GetComponent<SpriteRenderer>();
		}
		shiningEffect = transform.Find("Anim/ShiningEffect");
		possessedSprite = transform.Find("Anim/PossessedSprite");
		
		var eyesTransform = transform.Find("Anim/Sprite/eyes");
		if (eyesTransform != null) {
			eyes = eyesTransform.GetComponent<SpriteRenderer>();
		}
	}
	
	/// <summary>
	/// The SpawnPool calls this on spawn and despawn. The first spawn can come before Start has
	/// cached the references; ResetCube's checks skip any that are still unset.
	/// </summary>
	private void OnSpawned(PathologicalGames.SpawnPool pool)
	{
		ResetCube();
	}
	
	private void OnDespawned(PathologicalGames.SpawnPool pool)
	{
		ResetCube();
	}
	#endregion Unity events
	
	#region Private function
	private void ResetCube()
	{
		if (animator) {
			animator.transform.localScale = Vector3.one;
			animator.transform.localPosition = Vector3.zero;
			animator.transform.localEulerAngles = Vector3.zero;
		}
		
		if (spriteRenderer) {
			spriteRenderer.gameObject.SetActive(true);
			// Colour is set to opaque white on reset.
			var col = new Color(1, 1, 1, 1);
			spriteRenderer.color = col;
		}
		
		if (shiningEffect) {
			// GetComponentsInChildren includes the ShiningEffect transform itself, so the whole
			// effect is hidden, not only its children.
			var shines = shiningEffect.GetComponentsInChildren<Transform>();
			foreach (var shine in shines) {
				shine.gameObject.SetActive(false);
			}
		}
		
		if (eyes) {
			// The eyes return to opaque black.
			eyes.color = new Color(0, 0, 0, 1);
		}
		
		if (possessedSprite) {
			possessedSprite.gameObject.SetActive(false);
		}
	}
	#endregion Private function
}
