// Stand-in for FeedbackEffect, a camera image effect: a component that draws nothing (enabled is
// Behaviour's).
using UnityEngine;

public class FeedbackEffect : MonoBehaviour
{
}
