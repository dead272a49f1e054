/*
 * Holds one peon's recorded run, replays it, tracks ground contact and drives its animator. The
 * live peon gets one SaveInput per fixed step. Replays get PlayInput, which walks the same list by
 * index, and ResetInput rewinds both the pose and the index to DATA.ORIGIN. A collider counts as
 * ground while it touches with an upward-facing normal, and isGrounded drops to false once none
 * are left.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PeonController : MonoBehaviour
{

    public Animator m_animator;
    /// <summary>
    /// Next recorded pose to play; ResetInput sets it back to 0.
    /// </summary>
    int CURRENT_PARTITION_INDEX = 0;
    public PeonWrapper DATA;
    private bool wasGrounded;
    public bool isGrounded;
    public bool IS_CURENT;
    /// <summary>
    /// Colliders currently giving floor contact; isGrounded is cleared only when this is empty.
    /// </summary>
    private List<Collider> collisions = new List<Collider>();
    [Serializable]
    public struct PartitionInput
    {
        public Vector3 position;
        public Quaternion rotation;

        public PartitionInput(Vector3 pos, Quaternion rot)
        {
            position = pos;
            rotation = rot;
        }
    }

    // Awake runs inside Instantiate, so the peon has its DATA before the caller records into it
    void Awake()
    {
        DATA = new PeonWrapper();
        DATA.ORIGIN = new PartitionInput(transform.position, transform.rotation);
    }
    void Update(){
    }
    public void ResetInput() {
        transform.position = DATA.ORIGIN.position;
        transform.rotation = DATA.ORIGIN.rotation;
        CURRENT_PARTITION_INDEX = 0;
    }
    // SAVE
    public void SaveInput(PartitionInput input) {
        if (DATA.PARTITION != null)
        {
            DATA.PARTITION.Add(input);
        }
    }

    /// <summary>
    /// MoveSpeed measures the movement over the ground, the x/z plane.
    /// </summary>
    public void Animate(Vector3 previousPos, Vector3 currentPos)
    {
        m_animator.SetBool("Grounded", isGrounded);
        if (!wasGrounded && isGrounded)
        {
            m_animator.SetTrigger("Land");
        }
        if (!isGrounded && wasGrounded)
        {
            m_animator.SetTrigger("Jump");
        }
        // Horizontal distance moved in one step, times 15; moving 0.1 units gives 1.5.
        m_animator.SetFloat("MoveSpeed", new Vector2(previousPos.x - currentPos.x, previousPos.z - currentPos.z).magnitude * 15);

        if (!wasGrounded && isGrounded)
        {
            m_animator.SetTrigger("Land");
        }
        if (!isGrounded && wasGrounded)
        {
            m_animator.SetTrigger("Jump");
        }
        // Taken after the triggers, since the physics step comes between two calls.
        wasGrounded = isGrounded;
    }

    public void PlayInput() {
        // When the run is used up, the replay stays at its last pose until ResetInput.
        if (DATA.PARTITION == null || CURRENT_PARTITION_INDEX >= DATA.PARTITION.Count) return;
        PartitionInput input = DATA.PARTITION[CURRENT_PARTITION_INDEX];
        // Called before the move, with the old and recorded positions, so a replay derives
        // MoveSpeed from the step between poses as the live peon does.
        Animate(transform.position, input.position);
        transform.position = input.position;
        transform.rotation = input.rotation;
        CURRENT_PARTITION_INDEX += 1;
    }


    public bool isCurrent() { return IS_CURENT; }

    void OnCollisionEnter(Collision collision)
    {
        foreach (ContactPoint contact in collision.contacts)
        {
            // A dot with up above 0.5 means the normal is within 60 degrees of vertical, so walls
            // and ceilings do not ground the peon.
            if (Vector3.Dot(contact.normal, Vector3.up) > 0.5f)
            {
                if (!collisions.Contains(collision.collider))
                {
                    collisions.Add(collision.collider);

                }
                isGrounded = true;
            }
        }
    }

    void OnCollisionStay(Collision collision)
    {
        ContactPoint[] contactPoints = collision.contacts;
        bool validSurfaceNormal = false;
        for (int i = 0; i < contactPoints.Length; i++)
        {
            if (Vector3.Dot(contactPoints[i].normal, Vector3.up) > 0.5f)
            {
                validSurfaceNormal = true; break;
            }
        }
        if (validSurfaceNormal)
        {
            isGrounded = true;
            if (!collisions.Contains(collision.collider))
            {
                collisions.Add(collision.collider);
            }
        }
        else
        {
            // A collider touching only at steep normals is dropped, but another floor collider
            // still keeps isGrounded true.
            if (collisions.Contains(collision.collider))
            {
                collisions.Remove(collision.collider);

            }
            if (collisions.Count == 0) { isGrounded = false; }
        }
    }
    void OnCollisionExit(Collision collision)
    {
        if (collisions.Contains(collision.collider))
        {
            collisions.Remove(collision.collider);
        }
        if (collisions.Count == 0) { isGrounded = false; }
    }
}
