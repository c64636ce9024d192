/*
 * Base for the mouse and key driven selection tools: every input handler is an empty virtual, so a
 * subclass overrides only the inputs it uses, while the three events are abstract and must be
 * declared by each subclass.
 */
using System;

using System.Windows;

namespace PdfReviewer
{
    abstract class SelectionTool
    {
        public virtual void OnMouseLeftButtonDown(SelectionPoint location)
        {

        }

        public virtual void OnMouseLeftButtonUp(SelectionPoint location)
        {
        }

        public virtual void OnMouseMove(SelectionPoint location)
        {
        }

        public virtual void OnKeyDown(System.Windows.Input.Key key)
        {
        }

        public virtual void OnKeyUp(System.Windows.Input.Key key)
        {
        }

        public abstract event EventHandler<SelectionEventArgs> SelectionUpdated;
        public abstract event EventHandler<SelectionEventArgs> SelectionFinished;
        public abstract event EventHandler<CursorEventArgs> CursorUpdated;
    }
}
