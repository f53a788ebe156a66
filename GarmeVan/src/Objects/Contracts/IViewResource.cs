/*
 * Declares a disposable view with a name, position, size, visibility and window flags, events for
 * loading, activation, focus and closing, and commands that move, resize, change the state of and
 * close it; the Newtonsoft import serves the JSON property update.
 */
using System;
using Newtonsoft.Json.Linq;

namespace GarmeVan.Objects.Contracts
{
   public interface IViewResource:IDisposable
    {
        string Name { get; set; }

        int Left { get; set; }

        int Top { get; set; }
        
        int RelativeLeft { get; set; }

        int RelativeTop { get; set; }
        
        int Width { get; set; }

        int Height { get; set; }
        
        bool IsVisible { get; set; }
        
        bool ShowInTaskbar { get; set; }
        
        /// <summary>
        /// Read-only here, so only an implementation sets it; it pairs with the ViewLoaded event.
        /// </summary>
        bool IsViewLoaded { get; }
       
        event Action ViewLoaded;

        event Action Activated;
        
        event Action Deactivated;
      
        event Action GotFocus;
       
        event Action Closed;
        
        void UpdateViewProperties(JObject viewProperties);
       
        /// <summary>
        /// The parent is given as an integer, not as a view object.
        /// </summary>
        int  Parent { get; set; }
        
        int ZIndex { get; set; }
        
        bool TopMost { get; set; }
      
        bool IsCloseable { get; set; }
        
        bool HideWhenClose { get; set; }
       
        string Title { get; set; }

        void Focus();
      
        void Activate();
       
        void SetPosition(int x, int y, bool isRelativePosition);
       
        void SetSize(int width, int height);
      
        void SetMinSize(int width, int height);
      
        void SetMaxSize(int width, int height);
       
        /// <summary>
        /// Combines SetPosition and SetSize in one call, with the same relative-position flag.
        /// </summary>
        void SetPositionAndSize(int x, int y, int width, int height, bool isRelativePosition);
       
        void Close();

        bool CanMinimize { get; set; }
        
        bool CanMaximize { get; set; }

        int NonClientWidth { get; set; }
        
        int NonClientHeight { get; set; }

        void Maximize();
       
        void Restore();
       
        void Minimize();
       
        void BringToFront();
    }
}
