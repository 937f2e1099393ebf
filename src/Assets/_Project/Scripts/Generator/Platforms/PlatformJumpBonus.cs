using UnityEngine;

public class PlatformJumpBonus : PlatformBase
{
    public static float JumpHeight = 2f;

    public int Jumps = 1;

    public int Length = 4;

    void OnTriggerEnter(Collider coll)
    {
        Player player = coll.GetComponent<Player>();
        if (!player || player.IsDead || player.JumpsLeft > 0)
        {
            return;
        }

        player.JumpsLeft = Jumps;
        player.JumpLength = Length;
        player.StartCoroutine(player.Jumping(parentRow));
    }

    // The velocity change, in the runner's own frame (x ahead, y up), of a throw from "from" that comes down at "to".
    public static Vector3 CalculateForce(Vector3 from, Vector3 to, float gravityMultiplier)
    {
        float g = Physics.gravity.magnitude * gravityMultiplier;
        float up = Mathf.Sqrt(2f * g * JumpHeight);
        float time = 2f * up / g;
        float dist = (to - from).magnitude;

        return new Vector3(dist / time, up, 0f);
    }
}
