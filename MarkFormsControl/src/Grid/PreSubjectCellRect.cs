/*
 * Pairs a rectangle with a short and a full subject title.
 */
using System;
using System.Drawing;

namespace  MarkFormsControl.Grid 
{
	public struct PreSubjectCellRect
	{
		public Rectangle rect;
		public String subjectTitle;
		public String subjectFullTitle;
	}
}
