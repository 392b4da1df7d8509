/*
 * Moves the object across the X/Z plane from the arrow keys, adding each pressed key into one
 * direction every frame.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class Mover : MonoBehaviour
{
    private void Start()
    {
        
    }

    private void Update()
    {
        Vector3 direction = Vector3.zero;

        if (Keyboard.current.leftArrowKey.isPressed)
        {
            direction += new Vector3(-1, 0, 0);
        }
        if (Keyboard.current.rightArrowKey.isPressed)
        {
            direction += new Vector3(1, 0, 0);
        }
        if (Keyboard.current.upArrowKey.isPressed)
        {
            direction += new Vector3(0, 0, 1);
        }
        if (Keyboard.current.downArrowKey.isPressed)
        {
            direction += new Vector3(0, 0, -1);
        }

        // Speed is one unit per second; diagonals reach about 1.41, and opposite keys cancel to
        // zero.
        transform.position += direction * Time.deltaTime;
    }
}
