/*
 * Counts workflow states for each type: every type holds a list of status and count pairs, and the
 * list starts empty.
 */
using System;
using System.Collections.Generic;

namespace GALREVAN.RoyaltyFundsMng.Business.Models;

public class WorkflowStatesCounts
{
    public int? Count { get; set; }
    public string Status { get; set; }
}
public class RoyaltyFundsTypeCountState
{
    public string Type { get; set; }
    public List<WorkflowStatesCounts>? WorkflowStates { get; set; } = new List<WorkflowStatesCounts>();
}
