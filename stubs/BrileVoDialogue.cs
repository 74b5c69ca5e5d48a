// Stand-in for the AI dialogue components that src/BrileVo/SimpleUI.cs hands clicks and text to.
// The language-model service behind them is not rebuilt: each prints the request it got.
using UnityEngine;

namespace BrileVo
{
    public class BarkAIDialogue : MonoBehaviour
    {
        public void Talk()
        {
            Debug.Log("[bark dialogue] request from " + gameObject.name);
        }
    }

    public class InteractiveAIDialogue : MonoBehaviour
    {
        public void Talk(string text)
        {
            Debug.Log("[interactive dialogue] request: <" + text + ">");
        }
    }
}
