/*
 * Shows a paged tutorial that pauses play: after a save load it closes at once, otherwise it
 * stretches to fill the TutorialHolder object, shows the first card and freezes time a second
 * later.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.UI;

public class TutorialWindow : MonoBehaviour
{
    [SerializeField] Sprite[] tutorialCards; //Images containing tutorial info
    [SerializeField] Image cardImage;
    [SerializeField] GameObject nextButton, prevButton;

    int cardIndex;

    IEnumerator Start()
    {
        if (Game.LoadFromSave)
        {
            Close();
            yield break;
        }
        transform.SetParent(GameObject.FindGameObjectWithTag("TutorialHolder").transform);

        var rect = transform as RectTransform;
        rect.sizeDelta = Vector2.zero;
        rect.localPosition = Vector3.zero;
        rect.localScale = Vector3.one;

        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.anchoredPosition = Vector2.zero;

        cardIndex = 0;
        UpdateState();
        // WaitForSeconds runs on scaled time, so the pause must come after it or the wait would
        // never end.
        yield return new WaitForSeconds(1.0f); //Extra delay to allow more negative touches to go through the game
        Time.timeScale = 0;
    }

    public void Next()
    {
        cardIndex++;
        UpdateState();
    }
    public void Previous()
    {
        cardIndex--;
        UpdateState();
    }
    public void Close()
    {
        Time.timeScale = 1;
        Destroy(gameObject);
    }

    void UpdateState()
    {
        // Hiding the end buttons keeps cardIndex in range; with three cards, Next hides at index
        // 2.
        prevButton.SetActive(cardIndex > 0);
        nextButton.SetActive(cardIndex < tutorialCards.Length - 1);

        cardImage.sprite = tutorialCards[cardIndex];
    }
}
