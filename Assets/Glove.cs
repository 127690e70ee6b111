/*
 * A trophy glove slot that sizes itself, starts dark grey and turns white when MakeGlove marks it
 * earned.
 */
using UnityEngine;
using UnityEngine.UI;

public class Glove : MonoBehaviour
{
    public int has = 0;
    public int cost = 1;
    public Image im;
    public void Start()
    {
        var rectTransform = gameObject.GetComponent<RectTransform>();

        if (cost == 2)
        {
            // Integer division makes 2 / 2 and 1 / 1 both equal 1, so either cost gives a 260 by
            // 325 size.
            rectTransform.sizeDelta = new Vector2(260, 2 / cost * 325);
        }
        if (cost == 1)
        {
            rectTransform.sizeDelta = new Vector2(260, 1 / cost * 325);
        }
        SetColor(new Color(0.1f, 0.1f, 0.1f));
    }
    public void MakeGlove()
    {
        SetColor(Color.white);
    }

    public void SetColor(Color finalColor)
    {
        if (im==null)
        {
            // GetComponentsInChildren includes this object's own Image first, so index 1 is the
            // next Image found below it.
            im = transform.GetComponentsInChildren<Image>()[1];
        }
        if (im)
        {
            im.color = finalColor;
        }
    }
}
