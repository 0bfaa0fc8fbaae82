/*
 * Declares an empty class with no fields or methods.
 */
using UnityEngine;
using UnityEngine.UI;

public class MessageColorer {
}
