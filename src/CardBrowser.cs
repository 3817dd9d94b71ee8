/*
 * Lays card transforms out in side-by-side column groups whose count follows the content width,
 * rebuilding the groups when the width changes or a relayout is requested. Cards are dealt
 * round-robin across the groups. Old groups are destroyed only after every card has been moved
 * into the new ones.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CardBrowser : MonoBehaviour {

	public VerticalLayoutGroup rowPrefab;
	public RectTransform content;
	public float rowWidth;

	private bool init;
	private bool updateLayout;
	private bool internalUpdateLayout;

	private List<RectTransform> cards = new List<RectTransform>();
	private List<VerticalLayoutGroup> rows = new List<VerticalLayoutGroup>();

	void Init() {
		if (init)
			return;
		init = true;
	}

	// Use this for initialization
	void Start () {
	}

	/// <summary>
	/// Starting at -1 makes the first Update see a change and build the initial groups.
	/// </summary>
	float oldWidth = -1;

	// Update is called once per frame
	void Update () {
		if (oldWidth != content.rect.width) {
			oldWidth = content.rect.width;
			OrientationChanged ();
		}

		// This is checked before updateLayout, so a requested relayout runs in the frame it is
		// seen and once more on the following frame.
		if (internalUpdateLayout) {
			internalUpdateLayout = false;
			OrientationChanged ();
		}

		if (updateLayout) {
			updateLayout = false;
			internalUpdateLayout = true;
			OrientationChanged();
		}
	}

	public void OrientationChanged() {
		Init ();

		// The count rounds up and one fewer row is built, but at least one. Example: width 700 with
		// rowWidth 300 gives 3, so 2 rows are built; a width up to 600 builds 1.
		int newRowCount = (int)Mathf.Ceil(content.rect.width / rowWidth);

		List<VerticalLayoutGroup> newRows = new List<VerticalLayoutGroup> ();

		for (int i = 0; i < Mathf.Max(newRowCount-1, 1); ++i)
		{
			VerticalLayoutGroup newRow = Instantiate(rowPrefab);
			newRow.transform.SetParent(content);
			newRow.transform.localScale = Vector3.one;

			newRows.Add (newRow);
		}

		for (int i = 0; i < cards.Count; ++i)
		{
			// Card i goes to group i mod the group count; for example, card 4 with 3 groups lands
			// in group 1.
			cards[i].SetParent(newRows[i % newRows.Count].transform);
			cards[i].transform.localScale = Vector3.one;
		}

		foreach (VerticalLayoutGroup row in rows)
		{
			Destroy(row.gameObject);
		}
		rows = newRows;

		LayoutRebuilder.MarkLayoutForRebuild(transform as RectTransform);
	}

	public void AddCard(RectTransform card)
	{
		cards.Add (card);
		// A card added before any layout pass would have no group to join, so the groups are built
		// first.
		if (rows.Count == 0)
			OrientationChanged ();

		// The new card's index is Count-1, which keeps the same round-robin rule that a rebuild
		// uses.
		card.transform.SetParent(rows[(cards.Count-1) % rows.Count].transform);
		card.transform.localScale = Vector3.one;

		LayoutRebuilder.MarkLayoutForRebuild (transform as RectTransform);

		//HACK
		{
			ScrollableCard scrollableCard = card.GetComponent <ScrollableCard>();
			if (scrollableCard != null) {
				scrollableCard.Init ();
			}
		}
	}

	public void Clear() {
		for (int i = cards.Count - 1; i >= 0; --i) {
			RectTransform card = cards [i];
			cards.RemoveAt (i);
			Destroy (card.gameObject);
		}
		for (int i = cards.Count - 1; i >= 0; --i) {
			RectTransform card = cards [i];
			cards.RemoveAt (i);
			Destroy (card.gameObject);
		}

		LayoutRebuilder.MarkLayoutForRebuild (transform as RectTransform);
	}

	public void ResetScroll () {
		GetComponent<ScrollRect> ().verticalNormalizedPosition = 1;
	}

	public void UpdateLayout () {
		updateLayout = true;
	}

}
