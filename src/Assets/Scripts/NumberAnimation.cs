/*
 * Counts the Text on the same object from one integer to another over half a second, with the
 * prefix in front, then calls back once. Init must run first to fetch the Text. PlayNumAnim shows
 * the start value at once, and Update moves it on each frame.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

// 数字滚动：把所在物体的 Text 从 from 数到 to（带前缀），结束后回调
public class NumberAnimation : MonoBehaviour
{
    private float animTime = 0.5f;

    private string prefix = "";
    private Text text;
    private int from;
    private int to;
    private float elapsedTime;
    private bool playing;
    private Action endAction;

    public void Init(string prefix)
    {
        this.prefix = prefix;
        text = GetComponent<Text>();
    }

    public void PlayNumAnim(int from, int to, Action endAction)
    {
        this.from = from;
        this.to = to;
        this.endAction = endAction;
        elapsedTime = 0;
        playing = true;
        text.text = prefix + from;
    }

    void Update()
    {
        if (!playing)
        {
            return;
        }
        elapsedTime += Time.deltaTime;
        float t = Mathf.Min(elapsedTime / animTime, 1f);
        // For example, from 0 to 100 after 0.25 s gives t = 0.5, so the text shows prefix + 50.
        text.text = prefix + Mathf.RoundToInt(from + (to - from) * t);
        if (t >= 1f)
        {
            playing = false;
            endAction?.Invoke();
        }
    }
}
