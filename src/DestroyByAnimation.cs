/*
 * Each frame, once the animator's base-layer state reaches normalized time 1, returns the object
 * to its pool through PoolObject.Hide, or destroys it when no PoolObject is attached.
 */
using UnityEngine;
using Assets.Scripts.Factories;

public class DestroyByAnimation : MonoBehaviour
{
    [SerializeField]
    private Animator _animator;

	// Update is called once per frame
	void Update ()
	{
        if (_animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f)
        {
            var poolObject = gameObject.GetComponent<PoolObject>();

            if (poolObject != null)
            {
                poolObject.Hide();
            }
            else
            {
                Destroy(gameObject);
            }
        }
    }
}
