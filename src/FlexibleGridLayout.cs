/*
 * Unity UI layout group that arranges its child rects in a grid of Rows × Columns cells. All
 * positions and sizes are computed inside CalculateLayoutInputHorizontal; the other three layout
 * callbacks are empty. Uniform, Width and Height derive a square grid from the child count and set
 * the Fit flags. FixedRows and FixedColumns keep one inspector count and derive the other. On an
 * axis whose Fit flag is set, cells stretch to fill the rect; otherwise they keep CellSize.
 * Leftover space is distributed according to childAlignment.
 */
using UnityEngine;
using UnityEngine.UI;
public class FlexibleGridLayout : LayoutGroup
{
	public enum FitType
	{
		Uniform = 0,
		Width = 1,
		Height = 2,
		FixedRows = 3,
		FixedColumns = 4
	}

	public FitType fitType;

	[Min(1)]
	public int Rows;

	[Min(1)]
	public int Columns;

	public Vector2 Spacing;

	public bool FitX;

	public bool FitY;

	public Vector2 CellSize = new Vector2(100f, 100f);

	public override void CalculateLayoutInputHorizontal()
	{
		base.CalculateLayoutInputHorizontal();
		int count = base.rectChildren.Count;
		if (fitType == FitType.Width || fitType == FitType.Height || fitType == FitType.Uniform)
		{
			// For 10 children, sqrt(10) ≈ 3.16 rounds up to 4, giving a 4 × 4 grid. Max(count, 1)
			// keeps an empty group at 1 × 1.
			float sqrt = Mathf.Sqrt(Mathf.Max(count, 1));
			int gridSize = Mathf.Max(1, Mathf.CeilToInt(sqrt));
			Columns = Rows = gridSize;
			switch (fitType)
			{
			case FitType.Width:
				FitX = true;
				FitY = false;
				break;
			case FitType.Height:
				FitX = false;
				FitY = true;
				break;
			case FitType.Uniform:
				FitX = (FitY = true);
				break;
			}
		}
		Columns = Mathf.Max(1, Columns);
		Rows = Mathf.Max(1, Rows);
		// Width mode then trims the rows to what the count needs: 10 children over 4 columns gives
		// ceil(2.5) = 3 rows. Height mode trims the columns the same way below.
		if (fitType == FitType.Width || fitType == FitType.FixedColumns)
		{
			Rows = Mathf.Max(1, Mathf.CeilToInt((float)count / (float)Columns));
		}
		if (fitType == FitType.Height || fitType == FitType.FixedRows)
		{
			Columns = Mathf.Max(1, Mathf.CeilToInt((float)count / (float)Rows));
		}
		float width = base.rectTransform.rect.width;
		float height = base.rectTransform.rect.height;
		// Cell size that fills the rect after padding and the gaps between cells, used only on
		// axes whose Fit flag is set. For example, width 420, padding 10 + 10, 4 columns and
		// spacing 10 give (420 - 20 - 30) / 4 = 92.5.
		float cellWidth = (width - base.padding.horizontal - Spacing.x * (float)(Columns - 1)) / (float)Columns;
		float cellHeight = (height - base.padding.vertical - Spacing.y * (float)(Rows - 1)) / (float)Rows;
		CellSize.x = (FitX ? cellWidth : CellSize.x);
		CellSize.y = (FitY ? cellHeight : CellSize.y);
		float contentWidth = CellSize.x * (float)Columns + Spacing.x * (float)(Columns - 1);
		float contentHeight = CellSize.y * (float)Rows + Spacing.y * (float)(Rows - 1);
		// Free space is what is left after the content. It is negative when fixed-size cells
		// overflow the rect, and then centre or right alignment moves the content past the left
		// padding.
		float freeWidth = width - base.padding.horizontal - contentWidth;
		float freeHeight = height - base.padding.vertical - contentHeight;
		float offsetX = 0f;
		float offsetY = 0f;
		switch (m_ChildAlignment)
		{
		case TextAnchor.UpperCenter:
		case TextAnchor.MiddleCenter:
		case TextAnchor.LowerCenter:
			offsetX = freeWidth * 0.5f;
			break;
		case TextAnchor.UpperRight:
		case TextAnchor.MiddleRight:
		case TextAnchor.LowerRight:
			offsetX = freeWidth;
			break;
		}
		switch (m_ChildAlignment)
		{
		case TextAnchor.MiddleLeft:
		case TextAnchor.MiddleCenter:
		case TextAnchor.MiddleRight:
			offsetY = freeHeight * 0.5f;
			break;
		case TextAnchor.LowerLeft:
		case TextAnchor.LowerCenter:
		case TextAnchor.LowerRight:
			offsetY = freeHeight;
			break;
		}
		for (int i = 0; i < base.rectChildren.Count; i++)
		{
			// Children fill row by row: with 4 columns, child 5 lands in row 1, column 1.
			int row = i / Columns;
			int column = i % Columns;
			RectTransform rectTransform = base.rectChildren[i];
			float posX = base.padding.left + offsetX + (CellSize.x + Spacing.x) * (float)column;
			float posY = base.padding.top + offsetY + (CellSize.y + Spacing.y) * (float)row;
			SetChildAlongAxis(rectTransform, 0, posX, CellSize.x);
			SetChildAlongAxis(rectTransform, 1, posY, CellSize.y);
		}
		float totalMin = base.padding.horizontal + contentWidth;
		float totalMin2 = base.padding.vertical + contentHeight;
		float totalMinSize = base.padding.horizontal + CellSize.x;
		float totalMinSize2 = base.padding.vertical + CellSize.y;
		// The minimum size is one cell plus padding and the preferred size is the whole grid plus
		// padding, for each axis.
		SetLayoutInputForAxis(totalMinSize, totalMin, -1f, 0);
		SetLayoutInputForAxis(totalMinSize2, totalMin2, -1f, 1);
	}

	public override void CalculateLayoutInputVertical()
	{
	}

	public override void SetLayoutHorizontal()
	{
	}

	public override void SetLayoutVertical()
	{
	}
}
