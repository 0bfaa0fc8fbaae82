/*
 * A UtilityScreenController that adds nothing and inherits all its behaviour.
 */
using UnityEngine;

public class WatchScreenController : UtilityScreenController {
}
