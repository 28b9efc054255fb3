/*
 * Cycles keyboard focus through inputFields with Tab, or backwards with Shift+Tab, wrapping at
 * either end. It acts only when the selected object is one of the listed fields.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class TabInputFieldNavigator : MonoBehaviour
{
    public List<TMP_InputField> inputFields = new List<TMP_InputField>();
    
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
            {
                MoveFocus(-1);   // 이전으로
            }
            else
            {
                MoveFocus(1);    // 다음으로
            }
        }
    }
    
    private void MoveFocus(int direction)
    {
        if (inputFields == null || inputFields.Count == 0)
        {
            return;
        }

        GameObject current = EventSystem.current.currentSelectedGameObject;
        int index = inputFields.FindIndex(f => f.gameObject == current);
        
        if (index == -1)
        {
            return;
        }
        
        // Adding Count before the modulo keeps the index non-negative. With 4 fields, Shift+Tab at
        // index 0 gives (0 - 1 + 4) % 4 = 3.
        int nextIndex = (index + direction + inputFields.Count) % inputFields.Count;
        
        inputFields[nextIndex].ActivateInputField();
    }
}
