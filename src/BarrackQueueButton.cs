/*
 * Positions this queue button by its index, shows its count as a label, and shows or hides it.
 */
using UnityEngine;

public class BarrackQueueButton : MonoBehaviour
{
    public UILabel queueButtonLabel;

    private float BUTTON_WIDTH = -100;

    public void SettingButtonInfo(int indexNum, int count, bool isActivate)
    {
        // Each index step moves x by -100, so index 3 sits at x = -300.
        this.transform.localPosition = new Vector3(indexNum * BUTTON_WIDTH, this.transform.localPosition.y, this.transform.localPosition.z);
        queueButtonLabel.text = string.Format("x{0}", count);

        this.transform.gameObject.SetActive(isActivate);
    }
}
