/*
 * Animates a claw that drops onto a skin, picks it up and rises back, then tells the machine the
 * skin is unlocked.
 */
using System.Collections;
using UnityEngine;

public class UIClaw : MonoBehaviour
{
    public UISkinsMachineController machine;
    public Vector3 GrabOffset = new Vector3(0f, 1f, 0f);
    public float DownTime = 0.6f;
    public float HoldTime = 0.3f;
    public float UpTime = 0.8f;

    private Vector3 startPos;
    private bool hasStartPos;
    private Coroutine grabbing;

    public void Reset()
    {
        // The rest position is taken on the first Reset only, so later resets always return to it.
        if (!hasStartPos)
        {
            startPos = transform.localPosition;
            hasStartPos = true;
        }
        // Stops a grab in progress, so two grabs never move the claw at once.
        if (grabbing != null)
        {
            StopCoroutine(grabbing);
            grabbing = null;
        }
        transform.localPosition = startPos;
    }

    public void GrabSkin(Transform skin)
    {
        Reset();
        grabbing = StartCoroutine(Grab(skin));
    }

    private IEnumerator Grab(Transform skin)
    {
        // The top is the reset rest position, in world space, since GrabSkin calls Reset first.
        Vector3 top = transform.position;
        Vector3 bottom = skin.position + GrabOffset;
        yield return Move(top, bottom, DownTime);
        // Parents the skin keeping its world pose, so it rides up with the claw.
        skin.SetParent(transform, true);
        yield return new WaitForSeconds(HoldTime);
        yield return Move(bottom, top, UpTime);
        grabbing = null;
        // The machine is told only after the claw is back up. A grab stopped by Reset never calls
        // this.
        machine.OnSkinUnlocked();
    }

    private IEnumerator Move(Vector3 from, Vector3 to, float duration)
    {
        for (float t = 0f; t < duration; t += Time.deltaTime)
        {
            transform.position = Vector3.Lerp(from, to, t / duration);
            yield return null;
        }
        // Snaps to the end, because the loop stops before t reaches duration; a duration of zero
        // jumps straight there.
        transform.position = to;
    }
}
