/*
 * Button handlers forward a click to an assigned dialogue: one calls Talk without input, the other
 * passes the input field's current text.
 */
using TMPro;
using UnityEngine;

namespace BrileVo
{
    public class InteractButton : MonoBehaviour
    {
        public BarkAIDialogue Dialogue;

        public void Talk()
        {
            Dialogue.Talk();
        }
    }

    public class TalkButton : MonoBehaviour
    {
        public TMP_InputField Input;
        public InteractiveAIDialogue Dialogue;

        public void Talk()
        {
            Dialogue.Talk(Input.text);
        }
    }
}
