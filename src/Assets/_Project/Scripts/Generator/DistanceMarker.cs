/*
 * Scales this marker by its distance to a tracked Transform and hides it when there is nothing to
 * track. The `target` setter chooses which candidate to keep: a held Player target is never
 * replaced by another non-null value, and any other candidate replaces the current one only if it
 * is no farther away. The setter also sets the material. `Update` resizes the marker every frame
 * and stops tracking once the size falls below `MinSize`.
 */
using UnityEngine;

public class DistanceMarker : MonoBehaviour
{
    private Transform _target;
    private Renderer render;
    public Material DefaultMaterial;
    public Material PlayerMaterial;

    public float MinSize;
    public float MaxSize;
    public float MaxDistance;
    public float MinDistance;

    public bool OnlyForPlayer;

    private bool isTargetPlayer;

    public bool HasTarget
    {
        get { return _target != null; }
    }

    public Transform target
    {
        get { return _target; }
        set
        {
            // Assigning the same Transform again changes nothing, so the material and active state
            // are left as they are.
            if (_target == value)
                return;

            if (value != null)
            {
                // Once a Player target is held, only assigning null can clear it.
                if (_target != null && isTargetPlayer)
                    return;

                isTargetPlayer = value.GetComponent<Player>() != null;

                if (OnlyForPlayer && !isTargetPlayer)
                {
                    gameObject.SetActive(false);
                    return;
                }

                // `isTargetPlayer` already describes the new value here, so a Player candidate
                // skips this distance check and always replaces the current target.
                if (_target && !isTargetPlayer)
                {
                    float dist = (value.transform.position - transform.position).magnitude;
                    float prevDist = (_target.transform.position - transform.position).magnitude;
                    if (dist > prevDist)
                        return;
                }

                gameObject.SetActive(true);
                if (!render)
                    render = GetComponent<Renderer>();

                render.material = isTargetPlayer ? PlayerMaterial : DefaultMaterial;
            }
            else
            {
                gameObject.SetActive(false);
                isTargetPlayer = false;
            }
            
            _target = value;
        }
    }


    void Update ()
    {

        if (!_target)
            return;

        float dist = (target.position - transform.position).magnitude;

        float newSize = 0;
        
        if (isTargetPlayer)
        {
            // A Player target has no `MaxDistance` cutoff. For example, with `MinDistance` 2 and
            // dist 4, the size is 8 / 4 = 2.
            newSize = (MinDistance * 4) / dist;
        }
        else if (dist <= MaxDistance)
        {
            // For example, with `MinDistance` 2 and dist 4, the size is (0.5)^2 = 0.25. Beyond
            // `MaxDistance` the size stays 0, so it clamps to `MinSize` and the target is dropped.
            newSize = Mathf.Pow(MinDistance / dist, 2.0f);
        }

        if (newSize > MaxSize)
            newSize = MaxSize;
        else if (newSize < MinSize)
        {
            newSize = MinSize;
            // This bypasses the setter, so the marker stays active at `MinSize` and
            // `isTargetPlayer` keeps its value; later frames return early.
            _target = null;
        }

        Size = newSize;


	}

    public float Size
    {
        set {
            transform.localScale = Vector3.one * value;
        }
    }
	
}
