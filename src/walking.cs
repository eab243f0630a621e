/*
 * Animator state behaviour that overrides no callbacks, so it adds no behaviour.
 */
using UnityEngine;

public class walking : StateMachineBehaviour
{
}
