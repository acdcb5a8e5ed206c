using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
	/// <summary>
	/// Text label placement machinery.
	/// </summary>
	internal class RenderLabel
	{
		/// <summary> Draw a peak label. </summary>
		/// <param name="label"> The peak label. </param>
		public void DrawLabel(PeakLabel label)
		{
			this._labelToDraw = label;
			if (this.TraceNumber != this._labelToDraw.Trace)
			{
				return;
			}
			// In flagged-only mode labels already marked drawable are skipped; in normal mode
			// every label is cleared first and set again only once placed.
			if (this.DrawFlaggedOnly)
			{
				if (this._labelToDraw.CanDraw)
				{
					return;
				}
			}
			else
			{
				this._labelToDraw.CanDraw = false;
			}
			bool shifting = this.MaxShift != 0;
			if ((this.JoiningLine || shifting) && this.ShouldAbandonLabel())
			{
				return;
			}
			bool rotateLabel = this.Rotate || (this.DrawFont != null && this._labelToDraw.Rotated);
			this._boxWidth = 1;
			this._boxHeight = 1;
			int xCentre;
			int yCentre;
			int initialXCentre;
			this._initialPosition = this.InitializeLabelPosition(out initialXCentre, out yCentre);
			if (this._initialPosition == null)
			{
				return;
			}
			// Labels anchored within 10 pixels of a spot where an earlier label failed are skipped
			// without measuring, to save work in crowded regions.
			if (this.RejectedNear(initialXCentre))
			{
				return;
			}
			bool hasFormula;
			bool hasSmallText;
			Size[] lineSizes = this.CalculateBoundingBox(this.SplitAt, rotateLabel, out this._maxPixels, out hasFormula, out hasSmallText);
			if (this._boxHeight <= 0 || this._boxWidth <= 0 || lineSizes == null)
			{
				this.RejectedAt(initialXCentre);
				return;
			}
			// The position is recomputed now the box size is known; the first call ran with a 1x1
			// box only to get the anchor X for the rejection check.
			this._initialPosition = this.InitializeLabelPosition(out xCentre, out yCentre);
			if (this._initialPosition == null)
			{
				this.RejectedAt(initialXCentre);
				return;
			}
			int yBottom = this._initialPosition.Bottom;
			int yTop = this._initialPosition.Top;
			int yHighest = 0;
			int yLargestValid = yBottom;
			if (this._labelToDraw.AboveGraph && this.TraceCollision != null)
			{
				this.CalculateLabelPositionForAboveGraph(ref yBottom, ref yTop, shifting, ref yHighest, ref yLargestValid);
			}
			this._boxCollisionMargin = 0;
			if (this.Boxed || this._labelToDraw.Boxed)
			{
				if (this.GraphicsSurface.PageUnit == GraphicsUnit.Pixel)
				{
					// Boxes need a margin that grows with resolution: at 96 DPI it is 2 pixels,
					// and never less than 1.
					this._boxCollisionMargin = Math.Max(1, (int)this.GraphicsSurface.DpiX / 40);
				}
				else
				{
					this._boxCollisionMargin = 2;
				}
			}
			if (this.CalculateLabelPosition(ref yBottom, ref yTop, ref xCentre, yHighest, yLargestValid))
			{
				this.RejectedAt(initialXCentre);
				return;
			}
			if (!this.DrawFlaggedOnly)
			{
				this._labelToDraw.CanDraw = true;
			}
			// The pointer line starts on the label's own box, so it is tested before that box and
			// its marker are recorded.
			this._pointerClashes = this.TestClashBox && this._labelToDraw.HasPointerLine && this.ClashBoxList.TestLine(this._labelToDraw.X, this._labelToDraw.Y, this._labelToDraw.XEnd, this._labelToDraw.YEnd);
			// The placed box and its marker are recorded before drawing so later labels avoid
			// them, even in test-only mode.
			this.AddMarkerClashBoxes(yBottom, yTop);
			if (this.TestOnly)
			{
				return;
			}
			this.DrawLabelText(this._maxPixels, yBottom, yTop, xCentre, this.PeakCentreAdjust, this.SplitAt, hasFormula, rotateLabel, lineSizes);
			if (this._labelToDraw.Boxed || this.Boxed)
			{
				this.DrawBox(yBottom, yTop);
			}
			this.DrawPointer(yBottom, yTop, yLargestValid);
		}

		private void RejectedAt(int xCentre)
		{
			if (this._rejected != null && this._rejected.Length != 0)
			{
				// Pixels outside the reject array are ignored, so anchors off the collision range
				// are never recorded.
				int index = xCentre - this._rejectStartPixel;
				if (index >= 0 && index < this._rejected.Length)
				{
					this._rejected[index] = true;
				}
			}
		}

		private bool RejectedNear(int xCentre)
		{
			if (this._rejected != null && this._rejected.Length != 0)
			{
				int index = xCentre - this._rejectStartPixel;
				int i = index - 10;
				if (i < 0)
				{
					i = 0;
				}
				int end = index + 10;
				if (end > this._rejected.Length - 1)
				{
					end = this._rejected.Length - 1;
				}
				while (i <= end)
				{
					if (this._rejected[i])
					{
						return true;
					}
					i++;
				}
				return false;
			}
			return false;
		}

		/// <summary> Adds the label marker to the clashbox list. Also lengthens the markers since we tested for box clashes. </summary>
		/// <param name="yBottom"> The bottom Y of the box. </param>
		/// <param name="yTop"> The top Y of the box. </param>
		private void AddMarkerClashBoxes(int yBottom, int yTop)
		{
			this.ClashBoxList.Add(this._xLeft - this.MarginAdjustment, this._xRight + this.MarginAdjustment, yTop - this.MarginAdjustment, yBottom + this.MarginAdjustment, this._labelToDraw.ClientData);
			int yMin = Math.Min(this._markerStartY, this._markerEndY);
			int yMax = Math.Max(this._markerStartY, this._markerEndY);
			if (this._markerHasTwoParts)
			{
				this.ClashBoxList.Add(this._markerEndX - 1, this._markerEndX + 1, yMin - 1, this._splitPoint, null);
				this.ClashBoxList.Add(Math.Min(this._markerEndX, this._markerStartX), Math.Max(this._markerEndX, this._markerStartX), this._splitPoint, yMax + 1, null);
				return;
			}
			this.ClashBoxList.Add(this._markerLeftX - 1, this._xMarkerRight + 1, yMin - 1, yMax + 1, null);
		}

		/// <summary> Tests for the label being outside of the drawing area. </summary>
		/// <returns> true if label outside the drawing area. </returns>
		private bool ShouldAbandonLabel()
		{
			bool abandon = false;
			if (this.TraceCollision != null)
			{
				if (this._labelToDraw.X < this.XStartPoint || this._labelToDraw.X > this.XEndPoint || this._labelToDraw.Y < this.RectangleRegion.Top || this._labelToDraw.Y > this.RectangleRegion.Bottom)
				{
					abandon = true;
				}
			}
			else if (this._labelToDraw.X <= this.RectangleRegion.Left || this._labelToDraw.X >= this.RectangleRegion.Right || this._labelToDraw.Y < this.RectangleRegion.Top || this._labelToDraw.Y > this.RectangleRegion.Bottom)
			{
				abandon = true;
			}
			return abandon;
		}

		/// <summary> Calculate the size in pixels of each line of text, and the bounding box of the overall string.. </summary>
		/// <param name="splitAtString"> The guide sting for the secondary text font size. </param>
		/// <param name="rotateThisLabel"> The label is to be rotated 90 CW. </param>
		/// <param name="maxPixels"> # of pixels of longest line. </param>
		/// <param name="hasFormula"> There is a formula with special formatting present. </param>
		/// <param name="hasSmallText"> There is embedded small text. </param>
		/// <returns> Size of each visualized line. </returns>
		private Size[] CalculateBoundingBox(string splitAtString, bool rotateThisLabel, out int maxPixels, out bool hasFormula, out bool hasSmallText)
		{
			this._boxWidth = -1;
			this._boxHeight = -1;
			int totalHeight = 0;
			hasFormula = false;
			hasSmallText = false;
			maxPixels = -1;
			if (this.DrawFont == null || this._labelToDraw == null)
			{
				return null;
			}
			Size[] lineSizes = new Size[this._labelToDraw.Lines];
			int i;
			for (i = 0; i < this._labelToDraw.Lines; i++)
			{
				SizeF lineSize;
				if (this._labelToDraw.Formula != null && this._labelToDraw.Formula[i])
				{
					hasFormula = true;
					lineSize = this.GetLinePixelsForFormula(i, splitAtString, lineSizes);
				}
				else if (this._labelToDraw.SmallText != null && this._labelToDraw.SmallText[i])
				{
					hasSmallText = true;
					lineSize = this.GetLinePixelsForSmallText(i, splitAtString, lineSizes);
				}
				else
				{
					lineSize = EnhancedStringDisplay.MeasureStringExact(this.GraphicsSurface, this._labelToDraw.LineList[i], this.DrawFont);
					// Sizes are rounded to the nearest pixel, e.g. 12.5 becomes 13.
					lineSizes[i] = new Size((int)(lineSize.Width + 0.5), (int)(lineSize.Height + 0.5));
				}
				totalHeight += lineSizes[i].Height;
				if (lineSize.Width > (float)maxPixels)
				{
					maxPixels = (int)lineSize.Width;
				}
			}
			// With no lines or zero width the box stays at -1, which DrawLabel treats as a
			// rejection.
			if (i != 0 && maxPixels != 0)
			{
				// Rotating by 90 degrees swaps width and height; the extra pixel on each side is
				// added after the swap.
				this._boxWidth = maxPixels + this.MarginPixels;
				this._boxHeight = totalHeight + this.MarginPixels;
				if (rotateThisLabel)
				{
					int boxWidth = this._boxWidth;
					this._boxWidth = this._boxHeight;
					this._boxHeight = boxWidth;
				}
				this._boxHeight++;
				this._boxWidth++;
			}
			return lineSizes;
		}

		/// <summary>
		/// Retrieves the line pixel settings for small text.
		/// </summary>
		/// <param name="lineIndex"> Index of the line. </param>
		/// <param name="splitAtString"> Position of the split at. </param>
		/// <param name="lineSizes"> The order in which the lines are processed. </param>
		/// <returns> A SizeF approximating the region covered by the special small text of the label. </returns>
		private SizeF GetLinePixelsForSmallText(int lineIndex, string splitAtString, Size[] lineSizes)
		{
			SizeF stringSize = EnhancedStringDisplay.MeasureStringExact(this.GraphicsSurface, this._labelToDraw.LineList[lineIndex], this.DrawFont);
			EnhancedStringDisplay enhancedStringDisplay = new EnhancedStringDisplay(this._labelToDraw.LineList[lineIndex], splitAtString, this.GraphicsSurface, 0, 0, 0, false, false, 0, false, false, true, this.SmallFont, false)
			{
				StringFont = this.DrawFont
			};
			stringSize.Width = enhancedStringDisplay.GetStringLength(this._labelToDraw.LineList[lineIndex]);
			SizeF lineSize = stringSize;
			// Small text lines take less vertical space: with height 20 and a reduce factor of
			// 0.25 the stored height is 15.
			lineSize.Height -= (int)(stringSize.Height * this.SmallTextReduceHeight);
			lineSizes[lineIndex] = new Size((int)(lineSize.Width + 0.5), (int)(lineSize.Height + 0.5));
			// The returned size keeps the unadjusted height; only lineSizes carries the adjusted
			// height.
			return stringSize;
		}

		/// <summary>
		/// Retrieves the line pixels for formula.
		/// </summary>
		/// <param name="lineIndex"> Index of the line. </param>
		/// <param name="splitAtString"> Position of the split at. </param>
		/// <param name="lineSizes"> The order in which the lines are processed. </param>
		/// <returns> A SizeF approximating the region covered by the special formatting characters of the label. </returns>
		private SizeF GetLinePixelsForFormula(int lineIndex, string splitAtString, Size[] lineSizes)
		{
			SizeF stringSize = EnhancedStringDisplay.MeasureStringExact(this.GraphicsSurface, this._labelToDraw.LineList[lineIndex], this.DrawFont);
			EnhancedStringDisplay enhancedStringDisplay = new EnhancedStringDisplay(this._labelToDraw.LineList[lineIndex], splitAtString, this.GraphicsSurface, 0, 0, 0, false, false, 0, false, false, true, this.SmallFont, false)
			{
				StringFont = this.DrawFont
			};
			stringSize.Width = enhancedStringDisplay.GetStringLength(this._labelToDraw.LineList[lineIndex]);
			SizeF lineSize = stringSize;
			// Formula lines need extra room for sub- and superscripts: with height 20 and factor
			// 0.3 the stored height is 26.
			lineSize.Height += (int)(stringSize.Height * this.FormulaExtraHeight);
			lineSizes[lineIndex] = new Size((int)(lineSize.Width + 0.5), (int)(lineSize.Height + 0.5));
			return stringSize;
		}

		/// <summary> Initial values of box. </summary>
		/// <param name="xCentre"> The unscaled horizontal center of the box. </param>
		/// <param name="yCentre"> The unscaled vertical center of the box. </param>
		/// <returns> Corner of the box to the right of peak, at about the same height as peak. </returns>
		private LabelPosition InitializeLabelPosition(out int xCentre, out int yCentre)
		{
			LabelPosition labelPosition = new LabelPosition
			{
				Left = -1,
				Right = -1,
				Bottom = -1,
				Top = -1
			};
			yCentre = -1;
			xCentre = -1;
			bool isInGraph = true;
			switch (this._labelToDraw.XAnchor)
			{
			case TextLabel.XAnchor.LeftX:
				labelPosition.Left = this._labelToDraw.X;
				labelPosition.Right = labelPosition.Left + this._boxWidth;
				break;
			case TextLabel.XAnchor.CentreX:
				xCentre = this._labelToDraw.X;
				labelPosition.Left = xCentre - this._boxWidth / 2;
				labelPosition.Right = labelPosition.Left + this._boxWidth;
				break;
			case TextLabel.XAnchor.RightX:
				labelPosition.Right = this._labelToDraw.X;
				labelPosition.Left = labelPosition.Right - this._boxWidth;
				break;
			}
			switch (this._labelToDraw.YAnchor)
			{
			case TextLabel.YAnchor.TopY:
				labelPosition.Top = this._labelToDraw.Y;
				labelPosition.Bottom = labelPosition.Top + this._boxHeight;
				break;
			case TextLabel.YAnchor.CentreY:
				yCentre = this._labelToDraw.Y;
				labelPosition.Top = yCentre - this._boxHeight / 2;
				labelPosition.Bottom = labelPosition.Top + this._boxHeight;
				break;
			case TextLabel.YAnchor.BottomY:
				labelPosition.Bottom = this._labelToDraw.Y;
				labelPosition.Top = labelPosition.Bottom - this._boxHeight;
				break;
			}
			// Only anchors inside the plot are pushed fully into it; if that fails the label is
			// dropped.
			if (this.ForceInGraph && this.RectangleRegion.Contains(this._labelToDraw.X, this._labelToDraw.Y))
			{
				isInGraph = labelPosition.PutLabelBoxInGraph(this.RectangleRegion);
			}
			if (!isInGraph)
			{
				return null;
			}
			return labelPosition;
		}

		/// <summary> Calculates the position of the text box and peak marker. </summary>
		/// <param name="yBottom"> out bottom of the final box. </param>
		/// <param name="yTop"> out top of the final box. </param>
		/// <param name="shifting"> left-right shifting to be performed. </param>
		/// <param name="yHighest"> highest inf trace point in the label area. </param>
		/// <param name="yLargestValid"> highest in trace point over the center of the peak. </param>
		private void CalculateLabelPositionForAboveGraph(ref int yBottom, ref int yTop, bool shifting, ref int yHighest, ref int yLargestValid)
		{
			this._xLeft = 0;
			this._xRight = 0;
			yLargestValid = this.TraceCollision.Above(this._labelToDraw.X, this._labelToDraw.X);
			int yAbove = this.TraceCollision.Above(this._initialPosition.Left, this._initialPosition.Right);
			this._labelOffset = 0;
			bool shiftingRight = true;
			yHighest = yAbove;
			if (shifting)
			{
				bool keepShifting = true;
				do
				{
					this._xLeft = this._initialPosition.Left + this._labelOffset;
					this._xRight = this._initialPosition.Right + this._labelOffset;
					// Smaller Y values are higher on screen; yAbove grows as the lowest of the
					// per-position tops, yHighest keeps the highest.
					int yTrace = this.TraceCollision.Above(this._xLeft, this._xRight);
					if (yTrace > yAbove)
					{
						yAbove = yTrace;
					}
					if (yTrace < yHighest)
					{
						yHighest = yTrace;
					}
					if (shiftingRight)
					{
						if (this._labelOffset < this.MaxShift)
						{
							this._labelOffset += this.LeftRightLabelShiftStep;
						}
						else
						{
							this._labelOffset = -this.LeftRightLabelShiftStep;
							shiftingRight = false;
						}
					}
					else if (this._labelOffset > -this.MaxShift)
					{
						this._labelOffset -= this.LeftRightLabelShiftStep;
					}
					else
					{
						keepShifting = false;
					}
				}
				while (keepShifting);
			}
			// The smaller Y (higher on screen) of the peak apex and the highest trace point under
			// any shifted box position is used, so the label starts clear of the trace wherever it
			// is shifted.
			yBottom = Math.Min(yLargestValid, yAbove);
			yTop = yBottom - this._boxHeight;
		}

		/// <summary> Calculates the figures to draw the text label box and the connecting line. </summary>
		/// <param name="yBottom"> good bottom Y value for text box. </param>
		/// <param name="yTop"> result top Y value of text box. </param>
		/// <param name="xCentre"> result X value of text box center. </param>
		/// <param name="yHighest"> the highest point near the peak in the trace. </param>
		/// <param name="yLargestValid"> the highest point above the peak. </param>
		/// <returns> True - the label could not be placed, false - draw the label. </returns>
		private bool CalculateLabelPosition(ref int yBottom, ref int yTop, ref int xCentre, int yHighest, int yLargestValid)
		{
			this._markerStartX = 0;
			this._markerEndX = 0;
			this._markerLeftX = 0;
			this._xMarkerRight = 0;
			this._markerEndY = 0;
			this._markerStartY = 0;
			this._yFromMarkerAtBoxBottom = 0;
			bool jumpUp = false;
			bool jumpDownStart = false;
			int maxLabelJumpUp = this.RectangleRegion.Top;
			// Vertical jumps are limited to one and a half times MaxShift above the start: with
			// MaxShift 20 and yBottom 300 the label may rise to 270, but never above the plot top.
			int jumpLimit = (int)((double)this.MaxShift * 1.5);
			if (yBottom - jumpLimit > maxLabelJumpUp)
			{
				maxLabelJumpUp = yBottom - jumpLimit;
			}
			if (this._labelToDraw.AboveGraph)
			{
				int yLimit = yLargestValid - jumpLimit;
				maxLabelJumpUp = Math.Max(maxLabelJumpUp, yLimit);
				// A label already sitting at the highest trace point cannot rise, so it may only
				// try going below the peak apex, if permitted.
				jumpUp = yBottom != yHighest;
				if (!jumpUp)
				{
					jumpDownStart = this.AllowLabelsBelowPeakApex;
				}
			}
			this._labelOffset = 0;
			this._markerHasTwoParts = false;
			this._splitPoint = 0;
			// The first pass only shifts half of MaxShift either way, so a nearby position is
			// preferred; the second pass widens to the full MaxShift and begins leftward shifts at
			// half of MaxShift.
			int maxShift = this.MaxShift / 2;
			int labelReset = 0;
			bool rejected = this.TryLabelShiftPattern(yHighest, ref yBottom, jumpUp, ref yTop, out xCentre, yLargestValid, jumpDownStart, maxLabelJumpUp, labelReset, maxShift);
			if (rejected)
			{
				maxShift = this.MaxShift;
				labelReset = this.MaxShift / 2;
				rejected = this.TryLabelShiftPattern(yHighest, ref yBottom, jumpUp, ref yTop, out xCentre, yLargestValid, jumpDownStart, maxLabelJumpUp, labelReset, maxShift);
			}
			return rejected;
		}

		private bool TryLabelShiftPattern(int yHighest, ref int yBottom, bool jumpUp, ref int yTop, out int xCentre, int yLargestValid, bool jumpDownStart, int maxLabelJumpUp, int labelReset, int maxShift)
		{
			int left = this.RectangleRegion.Left;
			int right = this.RectangleRegion.Right;
			int top = this.RectangleRegion.Top;
			int bottom = this.RectangleRegion.Bottom;
			this._isShiftingRight = true;
			this._shifting = true;
			bool jumpDown = false;
			bool repeat;
			bool rejected;
			do
			{
				this._xLeft = this._initialPosition.Left + this._labelOffset;
				this._xRight = this._initialPosition.Right + this._labelOffset;
				xCentre = (this._xLeft + this._xRight) / 2;
				// A position is first rejected if any edge leaves the plot, before the costlier
				// trace and clash box tests.
				rejected = this._xLeft < left || this._xRight > right || yTop < top || yBottom > bottom;
				if (this.TestCollision && !rejected)
				{
					// The trace test uses only the box bottom, widened by the box margin, since
					// the trace lies below the label.
					rejected = this.TraceCollision.Collides(this._xLeft - this._boxCollisionMargin, this._xRight + this._boxCollisionMargin, yBottom);
				}
				if (this.TestClashBox && !rejected)
				{
					rejected = this.ClashBoxList.Test(this._xLeft - this.MarginAdjustment, this._xRight + this.MarginAdjustment, yTop - this.MarginAdjustment, yBottom + this.MarginAdjustment);
				}
				if (!rejected)
				{
					rejected = this.CalculateMarkerPosition(yBottom, yTop, xCentre, jumpDown, yLargestValid);
				}
				if (rejected)
				{
					this.TryNextShift(ref yBottom, ref yTop, yHighest, ref jumpUp, ref jumpDown, ref jumpDownStart, maxLabelJumpUp, labelReset, maxShift);
				}
				repeat = rejected && this._shifting;
			}
			while (repeat);
			return rejected;
		}

		private void TryNextShift(ref int yBottom, ref int yTop, int yHighest, ref bool jumpUp, ref bool jumpDown, ref bool jumpDownStart, int maxLabelJumpUp, int labelOffsetReset, int labelMaxShift)
		{
			if (this._isShiftingRight)
			{
				if (this._labelOffset < labelMaxShift)
				{
					this._labelOffset += this.LeftRightLabelShiftStep;
					return;
				}
				// On reaching the right limit the offset jumps to the left side, skipping the
				// already tested band near zero by labelOffsetReset.
				this._labelOffset = -this.LeftRightLabelShiftStep - labelOffsetReset;
				this._isShiftingRight = false;
				return;
			}
			else
			{
				if (this._labelOffset > -labelMaxShift)
				{
					this._labelOffset -= this.LeftRightLabelShiftStep;
					return;
				}
				// Jumping down restarts from the initial bottom and happens once, after upward
				// jumps are used up or when there was no room to jump up.
				if (jumpDownStart)
				{
					jumpDown = true;
					jumpDownStart = false;
					yBottom = this._initialPosition.Bottom;
				}
				if (jumpUp)
				{
					yBottom -= this.UpDownLabelShiftStep;
					if (yBottom <= maxLabelJumpUp)
					{
						yBottom = maxLabelJumpUp;
						jumpUp = false;
						jumpDownStart = this.AllowLabelsBelowPeakApex;
					}
					yTop = yBottom - this._boxHeight;
					this._labelOffset = labelOffsetReset;
					this._isShiftingRight = true;
				}
				if (jumpDown)
				{
					yBottom += this.UpDownLabelShiftStep;
					// When a downward jump runs off the plot, the bottom is reset to the highest
					// trace point and further downward jumps end.
					if (yBottom >= this.RectangleRegion.Bottom)
					{
						yBottom = yHighest;
						jumpDown = false;
					}
					yTop = yBottom - this._boxHeight;
					this._labelOffset = labelOffsetReset;
					this._isShiftingRight = true;
				}
				// Shifting stops only when neither a jump up nor a jump down has restarted a
				// rightward sweep; otherwise the new height is swept again.
				this._shifting = this._isShiftingRight;
				return;
			}
		}

		/// <summary>
		/// Draws the actual label text lines (no connectors or boundary boxes).
		/// </summary>
		/// <param name="maxPixels"> Length in pixels of longest line. </param>
		/// <param name="yBottom"> Y value of bottom of first text line. </param>
		/// <param name="yTop"> Y value of top of entire box. </param>
		/// <param name="xCentre"> X value of horizontal center of text lines. </param>
		/// <param name="peakCenterAdjustValue"> Value of the peak width divided by 2. </param>
		/// <param name="splitAtString"> The string encoded as a float, that manages switching font size. </param>
		/// <param name="hasFormula"> Retrieves a value indicating whether this instance has formulas to draw. </param>
		/// <param name="isLabelRotated"> If set to <c>true</c> [is label rotated]. </param>
		/// <param name="lineSizes"> The size of text for each line. </param>
		private void DrawLabelText(int maxPixels, int yBottom, int yTop, int xCentre, int peakCenterAdjustValue, string splitAtString, bool hasFormula, bool isLabelRotated, Size[] lineSizes)
		{
			if (!isLabelRotated)
			{
				switch (this._labelToDraw.TextAlign)
				{
				case TextLabel.TextAlign.AlignLeft:
					this.StringFormat.Alignment = StringAlignment.Near;
					this.StringFormat.LineAlignment = StringAlignment.Far;
					break;
				case TextLabel.TextAlign.AlignCentre:
					this.StringFormat.Alignment = StringAlignment.Center;
					this.StringFormat.LineAlignment = StringAlignment.Far;
					break;
				case TextLabel.TextAlign.AlignRight:
					this.StringFormat.Alignment = StringAlignment.Far;
					this.StringFormat.LineAlignment = StringAlignment.Far;
					break;
				}
			}
			for (int i = 0; i < this._labelToDraw.Lines; i++)
			{
				int xLine = 0;
				int yLine;
				if (isLabelRotated)
				{
					// Rotated lines are spread horizontally around the centre by one character
					// height each: 3 lines of height 10 sit at -10, 0 and +10.
					xLine = (int)((float)(xCentre + peakCenterAdjustValue) - ((float)this._labelToDraw.Lines - 1f) * this.SingleChar.Height / 2f + (float)i * this.SingleChar.Height);
					yLine = yBottom;
					SizeF lineSize = EnhancedStringDisplay.MeasureStringExact(this.GraphicsSurface, this._labelToDraw.LineList[i], this.DrawFont);
					switch (this._labelToDraw.TextAlign)
					{
					case TextLabel.TextAlign.AlignLeft:
						break;
					case TextLabel.TextAlign.AlignCentre:
						yLine -= (int)(((float)maxPixels - lineSize.Width) / 2f);
						break;
					case TextLabel.TextAlign.AlignRight:
						yLine -= (int)((float)maxPixels - lineSize.Width);
						break;
					default:
						break;
					}
				}
				else
				{
					int heightBelow = 0;
					// Lines are stacked upward from the bottom, so each line's baseline sits above
					// the combined height of all lines below it.
					for (int j = i + 1; j < this._labelToDraw.Lines; j++)
					{
						heightBelow += lineSizes[j].Height;
					}
					yLine = yBottom - heightBelow - this.MarginAdjustment;
					if (hasFormula && this._labelToDraw.Formula[i])
					{
						int yBase = yLine;
						SizeF singleChar = this.SingleChar;
						// Formula lines are raised so their subscripts stay inside the box.
						yLine = yBase - (int)(singleChar.Width * this.FormulaExtraHeight / 1.2);
					}
					switch (this._labelToDraw.TextAlign)
					{
					case TextLabel.TextAlign.AlignLeft:
						xLine = xCentre - maxPixels / 2;
						this.StringFormat.Alignment = StringAlignment.Near;
						break;
					case TextLabel.TextAlign.AlignCentre:
						xLine = xCentre - maxPixels / 2;
						this.StringFormat.Alignment = StringAlignment.Center;
						break;
					case TextLabel.TextAlign.AlignRight:
						xLine = xCentre - maxPixels / 2;
						this.StringFormat.Alignment = StringAlignment.Far;
						break;
					}
				}
				this.DrawLabelTextLine(maxPixels, yTop, xCentre, splitAtString, isLabelRotated, i, xLine, yLine);
			}
		}

		/// <summary>
		/// Draws the label text line.
		/// </summary>
		/// <param name="maxPixels"> The maximum pixels. </param>
		/// <param name="yTop"> The y top. </param>
		/// <param name="xCentre"> The x centre. </param>
		/// <param name="sSplitAt"> The s split at. </param>
		/// <param name="isLabelRotated"> If set to <c>true</c> [is label rotated]. </param>
		/// <param name="lineIndex"> Index of the line. </param>
		/// <param name="xLine"> The x line. </param>
		/// <param name="yLine"> The y line. </param>
		private void DrawLabelTextLine(int maxPixels, int yTop, int xCentre, string sSplitAt, bool isLabelRotated, int lineIndex, int xLine, int yLine)
		{
			bool isFormula = this._labelToDraw.Formula != null && this._labelToDraw.Formula[lineIndex];
			bool isSmallText = this._labelToDraw.SmallText != null && this._labelToDraw.SmallText[lineIndex];
			if (isFormula || isSmallText)
			{
				this.DrawSpecialFormatText(lineIndex, isLabelRotated, xLine, yLine, xCentre, maxPixels, sSplitAt);
				return;
			}
			this.DrawStandardFormatText(lineIndex, isLabelRotated, xLine, yLine, yTop);
		}

		private void DrawStandardFormatText(int lineIndex, bool isLabelRotated, int xLine, int yLine, int yTop)
		{
			RectangleF layoutRectangle;
			switch (this._labelToDraw.TextAlign)
			{
			case TextLabel.TextAlign.AlignLeft:
				layoutRectangle = new RectangleF((float)xLine, (float)yTop, (float)(this._xRight - this._xLeft + 100), (float)(yLine - yTop + 1));
				break;
			case TextLabel.TextAlign.AlignCentre:
				layoutRectangle = new RectangleF((float)(this._xLeft - 50), (float)yTop, (float)(this._xRight - this._xLeft + 50 + 50), (float)(yLine - yTop + 1));
				break;
			case TextLabel.TextAlign.AlignRight:
				layoutRectangle = new RectangleF((float)xLine, (float)yTop, (float)(this._xRight - this._xLeft + 5), (float)(yLine - yTop + 1));
				break;
			default:
				layoutRectangle = new RectangleF((float)xLine, (float)yTop, (float)(this._xRight - this._xLeft + 100), (float)(yLine - yTop + 1));
				break;
			}
			if (isLabelRotated)
			{
				// Drawing is rotated 270 degrees about the line start so text reads upward; the
				// transform is reset straight away so later drawing is not rotated.
				this.GraphicsSurface.TranslateTransform(xLine - this.SingleChar.Width * 3f / 4f, (float)yLine);
				this.GraphicsSurface.RotateTransform(270f);
				this.GraphicsSurface.DrawString(this._labelToDraw.LineList[lineIndex], this.DrawFont, this.TextBrush, 0f, 0f, this.StringFormat);
				this.GraphicsSurface.ResetTransform();
				this.LabelsDrawn++;
				return;
			}
			this.LabelsDrawn++;
			this.GraphicsSurface.DrawString(this._labelToDraw.LineList[lineIndex], this.DrawFont, this.TextBrush, layoutRectangle, this.StringFormat);
		}

		/// <summary>
		/// Draws the special format text.
		/// </summary>
		/// <param name="lineIndex"> Index of the line. </param>
		/// <param name="isLabelRotated"> If set to <c>true</c> [is label rotated]. </param>
		/// <param name="xLine"> The x line. </param>
		/// <param name="yLine"> The y line. </param>
		/// <param name="xCentre"> x centre. </param>
		/// <param name="maxPixels"> The maximum pixels. </param>
		/// <param name="sSplitAt"> The s split at. </param>
		private void DrawSpecialFormatText(int lineIndex, bool isLabelRotated, int xLine, int yLine, int xCentre, int maxPixels, string sSplitAt)
		{
			int xstart;
			int ystart;
			if (isLabelRotated)
			{
				xstart = xLine - (int)(this.SingleChar.Width * 3f / 4f);
				ystart = yLine;
			}
			else
			{
				xstart = xCentre - maxPixels / 2;
				ystart = yLine;
			}
			new EnhancedStringDisplay(this._labelToDraw.LineList[lineIndex], sSplitAt, this.GraphicsSurface, maxPixels, (int)this.SingleChar.Height, 1, true, false, 0, this._labelToDraw.TextAlign == TextLabel.TextAlign.AlignCentre, isLabelRotated, true, this.SmallFont, true)
			{
				Xstart = xstart,
				Ystart = ystart,
				StringFont = this.DrawFont
			}.Display(this._labelToDraw.LineList[lineIndex], this.TextBrush);
		}

		/// <summary> Draws the box around the peak label text. </summary>
		/// <param name="yBottom"> bottom Y value [Y increases downwards]. </param>
		/// <param name="yTop"> top Y value. </param>
		private void DrawBox(int yBottom, int yTop)
		{
			int boxLeft = this._xLeft + 1;
			int boxRight = this._xRight - 1;
			// When shifting is enabled the box bottom follows the marker end instead of the
			// computed bottom.
			int boxBottom = ((this.MaxShift != 0) ? this._yFromMarkerAtBoxBottom : yBottom);
			this.GraphicsSurface.DrawLine(this.LinePen, boxLeft, yTop, boxRight, yTop);
			this.GraphicsSurface.DrawLine(this.LinePen, boxRight, yTop, boxRight, boxBottom);
			this.GraphicsSurface.DrawLine(this.LinePen, boxRight, boxBottom, boxLeft, boxBottom);
			this.GraphicsSurface.DrawLine(this.LinePen, boxLeft, boxBottom, boxLeft, yTop);
		}

		/// <summary> Draws the pointer connecting the peak and the label box. </summary>
		/// <param name="yBottom"> The bottom. </param>
		/// <param name="yTop"> The top. </param>
		/// <param name="yLargestValid"> The y largest valid. </param>
		private void DrawPointer(int yBottom, int yTop, int yLargestValid)
		{
			bool hasPointerLine = this._labelToDraw.HasPointerLine;
			// A computed marker is drawn whenever the label moved from its peak; it then replaces
			// the label's own pointer line.
			if (this.JoiningLine || this._labelOffset != 0 || (this.MaxShift != 0 && yBottom != yLargestValid))
			{
				if (hasPointerLine)
				{
					hasPointerLine = false;
				}
				RenderLabel.QualitySettings qualitySettings = this.SetQuality();
				if (this._markerHasTwoParts)
				{
					this.GraphicsSurface.DrawLine(this.LinePen, this._markerStartX, this._markerStartY, this._markerEndX, this._splitPoint);
					this.GraphicsSurface.DrawLine(this.LinePen, this._markerEndX, this._splitPoint, this._markerEndX, this._markerEndY);
				}
				else
				{
					this.GraphicsSurface.DrawLine(this.LinePen, this._markerStartX, this._markerStartY, this._markerEndX, this._markerEndY);
				}
				this.RestoreQuality(qualitySettings);
			}
			if (hasPointerLine)
			{
				int xMin = Math.Min(this._labelToDraw.X, this._labelToDraw.XEnd);
				int xMax = Math.Max(this._labelToDraw.X, this._labelToDraw.XEnd);
				int yMin = Math.Min(this._labelToDraw.Y, this._labelToDraw.YEnd);
				int yMax = Math.Max(this._labelToDraw.Y, this._labelToDraw.YEnd);
				// The label's own pointer line is drawn only if it hits neither the trace nor a
				// clash box, and is then recorded as a clash box.
				bool clashes = this.TestCollision && this.TraceCollision.Collides(xMin, xMax, yMax);
				if (this.TestClashBox && !clashes)
				{
					clashes = this._pointerClashes;
				}
				if (!clashes)
				{
					this.GraphicsSurface.DrawLine(this.LinePen, this._labelToDraw.X, this._labelToDraw.Y, this._labelToDraw.XEnd, this._labelToDraw.YEnd);
					this.ClashBoxList.Add(xMin, xMax, yMin, yMax, null);
				}
			}
		}

		/// <summary>
		/// Settings are only restored when SetQuality changed them, so the two calls must stay
		/// paired around the marker drawing.
		/// </summary>
		private void RestoreQuality(RenderLabel.QualitySettings qualitySettings)
		{
			if (this.SmoothJoiningLine)
			{
				this.GraphicsSurface.CompositingMode = qualitySettings.CompositingMode;
				this.GraphicsSurface.CompositingQuality = qualitySettings.CompositingQuality;
				this.GraphicsSurface.SmoothingMode = qualitySettings.SmoothingMode;
			}
		}

		private RenderLabel.QualitySettings SetQuality()
		{
			RenderLabel.QualitySettings qualitySettings = new RenderLabel.QualitySettings();
			qualitySettings.CompositingMode = this.GraphicsSurface.CompositingMode;
			qualitySettings.CompositingQuality = this.GraphicsSurface.CompositingQuality;
			qualitySettings.SmoothingMode = this.GraphicsSurface.SmoothingMode;
			if (this.SmoothJoiningLine)
			{
				this.GraphicsSurface.CompositingMode = CompositingMode.SourceOver;
				this.GraphicsSurface.CompositingQuality = CompositingQuality.HighQuality;
				this.GraphicsSurface.SmoothingMode = SmoothingMode.AntiAlias;
			}
			return qualitySettings;
		}

		/// <summary>
		/// Calculates where the peak markers should start and end. This routine also possibly moves the label left and right.
		/// </summary>
		/// <param name="yBottom"> The y bottom, initially a good bottom position. </param>
		/// <param name="yTop"> The y top. </param>
		/// <param name="xCentre"> The x centre. </param>
		/// <param name="jumpDown"> First time true prompts jump down. </param>
		/// <param name="yLargestValid"> The y largest valid. </param>
		/// <returns>
		/// True when no marker position could be found.
		/// </returns>
		private bool CalculateMarkerPosition(int yBottom, int yTop, int xCentre, bool jumpDown, int yLargestValid)
		{
			bool clashes = false;
			this._markerStartX = this._labelToDraw.X;
			this._markerStartY = yBottom - this.PeakMarkerGap;
			this._markerEndX = xCentre;
			this._markerEndY = yBottom - this.ShiftUpStep + this.PeakMarkerGap;
			this._yFromMarkerAtBoxBottom = this._markerEndY;
			this.OrderMarkerCoordinates();
			if (this.JoiningLine || this._labelOffset != 0 || (yBottom != yLargestValid && this.MaxShift != 0))
			{
				if (this._labelToDraw.AboveGraph)
				{
					this._markerStartY = yLargestValid;
				}
				else
				{
					this._markerStartY = this._labelToDraw.Y;
				}
				this._markerStartY -= this.PeakMarkerGap;
				bool tryVertical = true;
				bool trySide = false;
				bool tryTwoPart = this.ElbowMarkersPermitted;
				// After a downward jump the label sits beside the peak, so only a sideways marker
				// from the peak to the near box edge is tried.
				if (jumpDown)
				{
					tryVertical = false;
					trySide = true;
					tryTwoPart = false;
					this._markerEndY = (this._markerStartY = yLargestValid - this.PeakMarkerGap);
					if (this._markerEndY > yBottom)
					{
						this._markerEndY = yBottom;
					}
					if (this._markerEndY < yTop)
					{
						this._markerEndY = yTop;
					}
					if (this._isShiftingRight)
					{
						this._markerStartX = (this._markerLeftX = this._labelToDraw.X);
						this._markerEndX = (this._xMarkerRight = this._xLeft);
					}
					else
					{
						this._markerStartX = (this._markerLeftX = this._xRight);
						this._markerEndX = (this._xMarkerRight = this._labelToDraw.X);
					}
				}
				// Markers longer than twice MaxShift vertically are refused, so the label is moved
				// rather than joined by a long line.
				if (Math.Abs(this._markerEndY - this._markerStartY) > this.MaxShift * 2)
				{
					return true;
				}
				RenderLabel.MarkerAttempt markerAttempt = new RenderLabel.MarkerAttempt
				{
					VerticalMarkerTried = !tryVertical,
					SideMarkerTried = !trySide,
					TwoPartMarkerTried = !tryTwoPart
				};
				this._markerHasTwoParts = false;
				do
				{
					// The first pass tests the default diagonal marker; later passes try vertical,
					// then side, then elbow shapes in turn.
					if (clashes && !this.TryAnotherPosition(yBottom, xCentre, yLargestValid, yTop, markerAttempt))
					{
						break;
					}
					if (this.TestClashBox)
					{
						clashes = this.TestAgainstBoxes();
					}
					if (this.TestCollision && !clashes)
					{
						clashes = this.TestMarkerForTraceCollision();
					}
				}
				while (clashes && !markerAttempt.AllTried);
			}
			return clashes;
		}

		private bool TryAnotherPosition(int yBottom, int xCentre, int yLargestValid, int yTop, RenderLabel.MarkerAttempt markerAttempt)
		{
			if (markerAttempt.VerticalMarkerTried)
			{
				if (!markerAttempt.SideMarkerTried)
				{
					markerAttempt.SideMarkerTried = true;
					this.TrySideMarker(yBottom, yLargestValid, yTop);
				}
				else
				{
					if (markerAttempt.TwoPartMarkerTried)
					{
						return false;
					}
					// The two-part marker counts as exhausted only once attempt 5 has been set up,
					// so up to six elbow positions are tested before giving up.
					markerAttempt.TwoPartMarkerTried = markerAttempt.TwoPartMarkerAttempt >= 5;
					this._markerHasTwoParts = true;
					this._markerEndX = xCentre;
					this._markerEndY = yBottom - this.ShiftUpStep + this.PeakMarkerGap;
					this.TryNextTwoPartMarkerPosition(xCentre, markerAttempt.TwoPartMarkerAttempt);
					markerAttempt.TwoPartMarkerAttempt++;
				}
			}
			else
			{
				markerAttempt.VerticalMarkerTried = true;
				if (!this.TryVerticalMarker(yBottom, yLargestValid))
				{
					return false;
				}
			}
			return true;
		}

		private void OrderMarkerCoordinates()
		{
			if (this._markerStartX < this._markerEndX)
			{
				this._markerLeftX = this._markerStartX;
				this._xMarkerRight = this._markerEndX;
				return;
			}
			this._markerLeftX = this._markerEndX;
			this._xMarkerRight = this._markerStartX;
		}

		private bool TestMarkerForTraceCollision()
		{
			bool collides;
			if (this._markerHasTwoParts)
			{
				collides = this.TraceCollision.Collides(this._markerStartX, this._markerStartY, this._markerEndX, this._splitPoint);
			}
			else
			{
				int yMiddle = (this._markerStartY + this._markerEndY) / 2;
				if (this._xMarkerRight > this._markerLeftX + 1)
				{
					collides = this.TraceCollision.Collides(this._markerStartX, this._markerStartY, this._markerEndX, this._markerEndY);
				}
				else
				{
					// A near-vertical marker is tested as a short horizontal band at its middle
					// height, widened by LabelShiftStep each side.
					collides = this.TraceCollision.Collides(this._markerLeftX - this.LabelShiftStep, this._xMarkerRight + this.LabelShiftStep, yMiddle);
				}
			}
			return collides;
		}

		private void TrySideMarker(int yBottom, int yLargestValid, int yTop)
		{
			this._markerEndY = (this._markerStartY = yLargestValid + this.MarginAdjustment);
			if (this._markerEndY > yBottom)
			{
				this._markerEndY = yBottom;
			}
			if (this._markerEndY < yTop)
			{
				this._markerEndY = yTop;
			}
			if (this._isShiftingRight)
			{
				this._markerStartX = (this._markerLeftX = this._labelToDraw.X + this.MarginPixels);
				this._markerEndX = (this._xMarkerRight = this._xLeft);
				// The marker must run left to right with at least one pixel of length, so
				// endpoints are nudged apart when the box overlaps the peak.
				if (this._markerStartX > this._markerEndX)
				{
					this._markerStartX = (this._markerLeftX = this._markerEndX - 1);
				}
			}
			else
			{
				this._markerStartX = (this._markerLeftX = this._xRight);
				this._markerEndX = (this._xMarkerRight = this._labelToDraw.X - this.MarginPixels);
			}
			if (this._markerStartX > this._markerEndX)
			{
				this._markerEndX = (this._xMarkerRight = this._markerStartX + 1);
			}
		}

		private bool TryVerticalMarker(int yBottom, int yLargestValid)
		{
			// A vertical marker is only possible when the peak X lies within the box's horizontal
			// span.
			bool isUnderBox = this._labelToDraw.X >= this._xLeft && this._labelToDraw.X <= this._xRight;
			if (isUnderBox)
			{
				this._markerEndX = (this._xMarkerRight = this._labelToDraw.X);
				this._markerStartX = (this._markerLeftX = this._labelToDraw.X);
				this._markerStartY = yLargestValid - this.PeakMarkerGap;
				this._markerEndY = yBottom;
			}
			return isUnderBox;
		}

		private bool TestAgainstBoxes()
		{
			bool clashes;
			if (this._markerHasTwoParts)
			{
				clashes = this.ClashBoxList.TestLine(this._markerEndX, this._splitPoint, this._markerEndX, this._markerEndY);
				if (!clashes)
				{
					clashes = this.ClashBoxList.TestLine(this._markerStartX, this._markerStartY, this._markerEndX, this._splitPoint);
				}
			}
			else
			{
				clashes = this.ClashBoxList.TestLine(this._markerStartX, this._markerStartY, this._markerEndX, this._markerEndY);
			}
			return clashes;
		}

		private void TryNextTwoPartMarkerPosition(int xCentre, int twoPartMarkerAttempt)
		{
			switch (twoPartMarkerAttempt)
			{
			case 0:
				this._splitPoint = (this._markerEndY + this._markerStartY) / 2;
				return;
			case 1:
				// Each later attempt moves the elbow nearer the start: with start 100 and end 20,
				// attempt 0 splits at 60, attempt 1 at 80, attempt 2 at 90 and attempt 3 at about
				// 93.
				this._splitPoint = (this._markerEndY + 3 * this._markerStartY) / 4;
				return;
			case 2:
				this._splitPoint = (this._markerEndY + 7 * this._markerStartY) / 8;
				return;
			case 3:
				this._splitPoint = (this._markerEndY + 11 * this._markerStartY) / 12;
				return;
			case 4:
				// Attempt 4 computes the same split point as attempt 1.
				this._splitPoint = (this._markerEndY + this._markerStartY * 3) / 4;
				return;
			// Attempt 5 also pulls the vertical leg part way back towards the peak before
			// splitting one fifth of the way from the start.
			case 5:
				if (this._isShiftingRight)
				{
					this._markerEndX = (xCentre + this._markerLeftX) / 2;
				}
				else
				{
					this._markerEndX = (xCentre + this._xMarkerRight) / 2;
				}
				this._splitPoint = (this._markerEndY + 4 * this._markerStartY) / 5;
				return;
			default:
				this._splitPoint = (this._markerEndY + this._markerStartY) / 2;
				return;
			}
		}

		public void CreateRejectList(Collision collision)
		{
			if (collision != null)
			{
				int left = collision.Left;
				int right = collision.Right;
				this._rejectStartPixel = left;
				// One flag per pixel from collision.Left to collision.Right inclusive, e.g. Left
				// 50 and Right 149 give 100 entries.
				int width = right - left + 1;
				this._rejected = new bool[width];
			}
		}

		/// <summary> Gets or sets the graphics surface we are drawing to. </summary>
		public Graphics GraphicsSurface { get; set; }

		public int MarginPixels { get; set; }

		public int MarginAdjustment { get; set; }

		public SizeF SingleChar { get; set; }

		public int LeftRightLabelShiftStep { get; set; }

		/// <summary>
		/// Gets or sets the up down label shift step.
		/// </summary>
		/// <value>The up down label shift step.</value>
		public int UpDownLabelShiftStep { get; set; }

		/// <summary> Gets or sets a value to indicate whether to draw only flagged labels. </summary>
		public bool DrawFlaggedOnly { get; set; }

		/// <summary> Gets or sets the X start point. </summary>
		public int XStartPoint { get; set; }

		/// <summary> Gets or sets the X end point. </summary>
		public int XEndPoint { get; set; }

		/// <summary> Gets or sets the split prioritizing string parts. </summary>
		public string SplitAt { get; set; }

		/// <summary> Gets or sets the small font. </summary>
		public Font SmallFont { get; set; }

		/// <summary> Gets or sets the max label jump up. </summary>
		public int ShiftUpStep { get; set; }

		/// <summary> Gets or sets the peak marker gap. </summary>
		public int PeakMarkerGap { get; set; }

		/// <summary> Gets or sets a value to indicate to not draw the labels. </summary>
		public bool TestOnly { get; set; }

		/// <summary> Gets or sets the string format. </summary>
		public StringFormat StringFormat { get; set; }

		/// <summary> Gets or sets the peak center adjust. </summary>
		public int PeakCentreAdjust { get; set; }

		/// <summary>
		/// Gets or sets the labels drawn.
		/// </summary>
		/// <value> The labels drawn. </value>
		public int LabelsDrawn { get; set; }

		/// <summary>
		/// Gets or sets the text brush.
		/// </summary>
		/// <value> The text brush. </value>
		public Brush TextBrush { get; set; }

		/// <summary>
		/// Gets or sets the line pen.
		/// </summary>
		/// <value>
		/// The line pen.
		/// </value>
		public Pen LinePen { get; set; }

		/// <summary>
		/// Gets or sets the trace number.
		/// </summary>
		/// <value> The trace number. </value>
		public int TraceNumber { get; set; }

		/// <summary>
		/// Gets or sets the max label shift.
		/// </summary>
		/// <value> The max label shift. </value>
		public int MaxShift { get; set; }

		/// <summary> Gets or sets a value indicating whether [joining line]. </summary>
		public bool JoiningLine { get; set; }

		/// <summary>
		/// Gets or sets the trace collision.
		/// </summary>
		/// <value> The trace collision. </value>
		public Collision TraceCollision { get; set; }

		/// <summary>
		/// Gets or sets the rectangle region.
		/// </summary>
		/// <value> The rectangle region. </value>
		public Rectangle RectangleRegion { get; set; }

		public bool Rotate { get; set; }

		/// <summary> Gets or sets the draw font. </summary>
		public Font DrawFont { get; set; }

		/// <summary> Gets or sets the clash box list. </summary>
		public ClashBox ClashBoxList { get; set; }

		public bool Boxed { get; set; }

		/// <summary> Gets or sets the additional height for a formula. </summary>
		public double FormulaExtraHeight { get; set; }

		public double SmallTextReduceHeight { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether to [force in graph].
		/// </summary>
		/// <value> <c>true</c> if [force in graph]; otherwise, <c>false</c>. </value>
		public bool ForceInGraph { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [allow labels below peak apex].
		/// </summary>
		/// <value> <c>true</c> if [allow labels below peak apex]; otherwise, <c>false</c>. </value>
		public bool AllowLabelsBelowPeakApex { get; set; }

		public bool TestCollision { get; set; }

		/// <summary>
		/// Gets or sets a value as to whether to test against the clash box list.
		/// </summary>
		/// <value> <c> true </c> when test should be performed, <c> false </c> to ignore. </value>
		public bool TestClashBox { get; set; }

		/// <summary> Gets or sets a value indicating whether to smooth the joining line. </summary>
		public bool SmoothJoiningLine { get; set; }

		/// <summary> Gets or sets a value indicating whether elbow markers are permitted. </summary>
		public bool ElbowMarkersPermitted { get; set; }

		public int LabelShiftStep { get; set; }

		private PeakLabel _labelToDraw;

		private int _maxPixels;

		private int _markerStartX;
		private int _markerEndX;
		private int _markerStartY;
		private int _markerEndY;
		private int _yFromMarkerAtBoxBottom;
		private int _markerLeftX;
		private int _xMarkerRight;
		private int _labelOffset;
		private bool _markerHasTwoParts;
		private int _splitPoint;
		private int _xLeft;
		private int _xRight;
		private LabelPosition _initialPosition;
		private int _boxCollisionMargin;
		private int _boxHeight;
		private int _boxWidth;
		private bool _shifting;
		private bool _isShiftingRight;
		private bool _pointerClashes;

		private bool[] _rejected;
		private int _rejectStartPixel;
		private class QualitySettings
		{
			/// <summary>
			/// Gets or sets the compositing mode.
			/// </summary>
			/// <value> The compositing mode. </value>
			public CompositingMode CompositingMode { get; set; }

			/// <summary>
			/// Gets or sets the compositing quality.
			/// </summary>
			/// <value> The compositing quality. </value>
			public CompositingQuality CompositingQuality { get; set; }

			/// <summary>
			/// Gets or sets the smoothing mode.
			/// </summary>
			/// <value> The smoothing mode. </value>
			public SmoothingMode SmoothingMode { get; set; }
		}

		private class MarkerAttempt
		{
			public bool VerticalMarkerTried { get; set; }

			public bool SideMarkerTried { get; set; }

			public bool TwoPartMarkerTried { get; set; }

			public int TwoPartMarkerAttempt { get; set; }

			/// <summary> Gets a value indicating whether all attempts have been tried. </summary>
			public bool AllTried
			{
				get
				{
					// True once every marker shape is tried or was excluded at the start.
					return this.VerticalMarkerTried && this.SideMarkerTried && this.TwoPartMarkerTried;
				}
			}
		}
	}
}
