/*
 * At start, passes the UV offset between the mask sprite and this renderer's sprite to the
 * material's _MaskOffset property.
 */
using UnityEngine;

public class SpriteFX : MonoBehaviour
{
	public Sprite maskFX;

	private void Start()
	{
		SpriteRenderer spriteRenderer = base.GetComponent<SpriteRenderer>();
		Vector2 vector = this.maskFX.uv[0] - spriteRenderer.sprite.uv[0];
		spriteRenderer.material.SetVector("_MaskOffset", new Vector4(vector.x, vector.y));
	}

	private void Update()
	{
	}
}
