/*
 * Turns a UI button into a push-to-talk switch. The static isPlayerSay flag is true only while the
 * pointer is held on the button, and the button's Image swaps sprite and tint to show this.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Assets.OBVOVAN.Scripts.Audio
{
    public class PushToTalk : MonoBehaviour, IPointerDownHandler, IPointerUpHandler {

        // логическая переменная, есть ли голос
        public static bool isPlayerSay;

        // отображаемый на кнопке спрайт
        public Image soundImage;
        // отдаваемый спрайт
        public Sprite spritePush;
        // возвращемый спрайт
        public Sprite spriteNotPush;

        public void Awake()
        {
            // The Image is taken from this object and replaces any Image assigned in the
            // Inspector.
            soundImage = GetComponent<Image>();

            // задаём значения
            isPlayerSay = false;
            soundImage.sprite = spriteNotPush;
            soundImage.color = Color.white;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            isPlayerSay = true;

            soundImage.sprite = spritePush;
            soundImage.color = Color.green;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            // The flag is static, so every PushToTalk instance shares it, and releasing any of
            // them clears it.
            isPlayerSay = false;

            soundImage.sprite = spriteNotPush;
            soundImage.color = Color.white;
        }

    }
}
