/*
 * A serialisable pair: a list of partition inputs for where an agent is, and one input for where
 * its movement began.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class PeonWrapper
{
    // Parameter from in which partition the agent is
    public List<PeonController.PartitionInput> PARTITION;

    // Parameter to know the origin of the movement of the agent
    public PeonController.PartitionInput ORIGIN;

    public PeonWrapper(List<PeonController.PartitionInput> part, PeonController.PartitionInput or)
    {
        this.PARTITION = part;
        this.ORIGIN = or;
    }

    /// <summary>
    /// Fills both fields, so a default instance holds no nulls.
    /// </summary>
    public PeonWrapper()
    {
        this.PARTITION = new List<PeonController.PartitionInput>();
        this.ORIGIN = new PeonController.PartitionInput();
    }
}
