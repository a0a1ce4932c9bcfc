/*
 * Restores a pooled wall visual to its default look each time the spawn pool hands it out or takes
 * it back. The Animator's transform returns to a 2.5 by 2.5 scale, and every sprite under Anim is
 * reactivated and set to opaque black.
 */
using UnityEngine;
using System.Collections.Generic;
using PathologicalGames;
using System.Linq;

public class WallBehaviour : MonoBehaviour
{
    Animator animator;
    List<SpriteRenderer> spriteRenderer;
    
    void Start()
    {
        animator = GetComponentInChildren<Animator>();
        spriteRenderer = transform.Find("Anim").GetComponentsInChildren<SpriteRenderer>().ToList();
    }

    void OnSpawned(SpawnPool pool)
    {
        ResetCube();
    }

    void OnDespawned(SpawnPool pool)
    {
        ResetCube();
    }

    void ResetCube()
    {
        // Both fields are filled in Start, so a reset that runs before Start skips these steps
        // through the null checks.
        if(animator)
        {
            animator.transform.localScale = new Vector3(2.5f, 2.5f, 1f);
        }
        
        if(spriteRenderer != null)
        {
            foreach(SpriteRenderer cube in spriteRenderer)
            {
                cube.gameObject.SetActive(true);
                Color color = new Color(0f, 0f, 0f, 1f);
                cube.color = color;
            }
        }
    }
   
}
