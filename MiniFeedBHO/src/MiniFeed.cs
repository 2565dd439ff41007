/*
 * Hides parts of pages on one social site by type, inside the hosting browser. When the browser
 * hands over its site, SetSite subscribes to DocumentComplete and OnQuit, and Release undoes that.
 * On each completed top-level page whose URL matches, DocumentComplete reloads the user's options
 * from the registry. It then hides or filters the home feed, or clears or hides mini-feed entries
 * on profile pages. ShowOptions builds a dialog over the same option fields and writes them back
 * through SaveOptionsData.
 */
using System;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using MSHTML;

namespace MiniFeedBHO
{

    /// <summary>
    /// Values 1 to 12 are the numbers read from a feed icon's "filter=" link and double as indexes
    /// into the display array; 0 marks an item whose type could not be read.
    /// </summary>
    public enum PostType
    {
        Unknown = 0,
        Photos,
        Events,
        Group,
        Network,
        Wall,
        Relationship,
        Mobile,
        Friends,
        Interests,
        News,
        Status,
        Tagging
    }

    
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("69838AD0-3DDE-11DB-8AF6-B622A1EF5492")]
    [ComVisible(true)]
    [ProgId("MiniFeedBHO.BrowserMonitor")]

    public partial class MiniFeed : IMiniFeed, IObjectWithSite
    {
        /// <summary>
        /// Standard COM HRESULTs, raised through Marshal.ThrowExceptionForHR when the site lacks a
        /// needed interface or is absent.
        /// </summary>
        private const int E_FAIL = unchecked((int)0x80004005);
        private const int E_NOINTERFACE = unchecked((int)0x80004002);

        /// <summary>
        /// Same value as the Guid attribute, in braces; used as the registry subkey name when
        /// registering.
        /// </summary>
        public static string guid = "{69838AD0-3DDE-11DB-8AF6-B622A1EF5492}";

        /// <summary>
        /// Both default to false; LoadOptionsData replaces them from the registry values
        /// HideNewsFeed and HideMiniFeeds.
        /// </summary>
        private bool blankAllNewsFeed = false, hideOtherMiniFeeds = false;

        protected SHDocVw.IWebBrowser2 m_pIWebBrowser2 = null;
        protected SHDocVw.DWebBrowserEvents2_Event m_pDWebBrowserEvents2 = null;

        /// <summary>
        /// One flag per PostType value, 13 in all, indexed by the enum's integer. Every entry
        /// starts true, and index 0 is never loaded, saved or shown, so items of Unknown type are
        /// never hidden.
        /// </summary>
        private bool[] display = new bool[13];
        /// <summary>
        /// When true, entries on the user's own profile are hidden through the page's script.
        /// </summary>
        private bool clearMiniFeedEntries = true;

        private Regex regexFaceBookUrl = new Regex(@"^http://[^/]+facebook.com", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private Regex regexProfileUrl = new Regex(@"facebook.com/profile", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private Regex regexHome = new Regex(@"facebook.com/home", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Captures the digits of a story element id, so "story_123" yields "123".
        /// </summary>
        private Regex regexStory = new Regex(@"^story_(\d+)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private Regex regexMyProfile = new Regex(@"Profile \(This is you\)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Captures the number after "?filter=" in the first anchor's href; "...?filter=6" yields
        /// "6".
        /// </summary>
        private Regex reGetPostType = new Regex(@"<a[^>]+href=""[^""]+\?filter=(\d+)", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        [System.Runtime.InteropServices.DllImport("user32")]
        private static extern int SetParent(int hWndChild, int hWndNewParent);

        public MiniFeed()
        {
            for (int i = 0; i < this.display.Length; i++)
            {
                this.display[i] = true;
            }
        }
       
        /// <summary>
        /// Handler for the browser's DocumentComplete event; any exception ends in a message box
        /// rather than reaching the browser.
        /// </summary>
        protected void DocumentComplete(object pDisp, ref object objURL)
        {    	
			try
			{
			    // Frames raise this event with their own dispatch object, so only the top-level
			    // browser's own document is handled.
			    if (Object.Equals(m_pIWebBrowser2, pDisp))
			    {
                    IHTMLDocument3 doc;
                    string docURL = (string)objURL;

                    if (this.regexFaceBookUrl.IsMatch(docURL))
                    {
                        // Reloaded on every matching page, so changes saved from the options
                        // dialog apply from the next page load.
                        this.LoadOptionsData();

                        doc = (IHTMLDocument3)m_pIWebBrowser2.Document;

                        // Home page: hide the whole "home_main" block, or hide only the feed items
                        // whose type is switched off.
                        if (this.regexHome.IsMatch(docURL))
                        {
                            IHTMLElement divHomeMain = doc.getElementById("home_main");

                            if (divHomeMain != null)
                            {
                                if (this.blankAllNewsFeed)
                                {
                                    divHomeMain.style.display = "none";
                                }
                                else
                                {
                                    this.FilterNewsFeed(doc);
                                }

                                System.Runtime.InteropServices.Marshal.ReleaseComObject(divHomeMain);
                                divHomeMain = null;
                            }
                        }

                        // A URL can match both the home and profile patterns, and each branch runs
                        // independently.
                        if (regexProfileUrl.IsMatch(docURL))
                        {
                            bool isMyProfile = false;
                            IHTMLElementCollection headings = doc.getElementsByTagName("h1");

                            if (headings != null)
                            {
                                // Looks for an h1 whose text contains "Profile (This is you)",
                                // which marks the page as the user's own profile.
                                for (int i = 0; i < headings.length; i++)
                                {
                                    IHTMLElement heading = (IHTMLElement)headings.item(i, i);

                                    if (regexMyProfile.IsMatch(heading.innerText ?? String.Empty))
                                    {
                                        isMyProfile = true;
                                    }

                                    System.Runtime.InteropServices.Marshal.ReleaseComObject(heading);
                                    heading = null;
                                }

                                System.Runtime.InteropServices.Marshal.ReleaseComObject(headings);
                                headings = null;
                            }

                            // All story ids are gathered before any script runs, and the div
                            // collection is released first. When this test fails, for example on
                            // the user's own profile with clearing turned off, the else branch may
                            // still hide the whole "minifeed" block.
                            if (isMyProfile && this.clearMiniFeedEntries)
                            {
                                IHTMLElementCollection divs = doc.getElementsByTagName("div");

                                if (divs != null)
                                {
                                    List<string> matches = new List<string>();

                                    for (int i = 0; i < divs.length; i++)
                                    {
                                        IHTMLElement div = (IHTMLElement)divs.item(i, i);

                                        if ((div.id != null) && this.regexStory.IsMatch(div.id))
                                        {
                                            string number = this.regexStory.Match(div.id).Groups[1].Value;

                                            matches.Add(number);
                                        }

                                        System.Runtime.InteropServices.Marshal.ReleaseComObject(div);
                                        div = null;
                                    }

                                    System.Runtime.InteropServices.Marshal.ReleaseComObject(divs);
                                    divs = null;

                                    if (matches.Count > 0)
                                    {
                                        // Calls the page's own minifeed_hide_click function once
                                        // per id; a failure shows its message and the loop goes on
                                        // to the next id.
                                        foreach (string match in matches)
                                        {
                                            try
                                            {
                                                ((IHTMLDocument2)doc).parentWindow.execScript("minifeed_hide_click('" + match + "');", "JavaScript");
                                            }
                                            catch (Exception error)
                                            {
                                                MessageBox.Show(error.Message);
                                            }                                            
                                        }
                                    }
                                }
                            }
                            else if (this.hideOtherMiniFeeds)
                            {
                                // Another person's profile, or clearing turned off: hide the whole
                                // mini-feed block if that option is set.
                                IHTMLElement div = doc.getElementById("minifeed");

                                if (div != null)
                                {
                                    div.style.display = "none";

                                    System.Runtime.InteropServices.Marshal.ReleaseComObject(div);
                                    div = null;
                                }
                            }
                        }

                        if (doc != null)
                        {
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(doc);
                            doc = null;
                        }
                    }
			    }
			}
			catch(Exception eX)
			{
                MessageBox.Show(eX.ToString());
			}
        }

        /// <summary>
        /// Works in two passes. First it collects every div whose class contains "feed_item". Then
        /// for each one it reads the post type from a "feed_icon" child and hides the item when
        /// display is false for that type.
        /// </summary>
        private void FilterNewsFeed(IHTMLDocument3 doc)
        { 
            List<IHTMLElement> feedItems = new List<IHTMLElement>();
            IHTMLElementCollection divs = doc.getElementsByTagName("div");

            if (divs != null)
            {
                for (int i = 0; i < divs.length; i++)
                {
                    IHTMLElement div = (IHTMLElement)divs.item(i, i);

                    // Contains is a substring test, so a class list such as "feed_item big" also
                    // matches.
                    if ((div.className != null) && (div.className.Contains("feed_item")) )
                    {
                        feedItems.Add(div);
                    }

                    div = null;
                }

                System.Runtime.InteropServices.Marshal.ReleaseComObject(divs);
                divs = null;

                foreach (IHTMLElement div in feedItems)
                {
                    IHTMLElementCollection children = (IHTMLElementCollection)div.children;
                    int postType = (int)PostType.Unknown;

                    // Only direct children are scanned, and the first feed_icon child whose link
                    // number falls between 1 and 12 decides the type.
                    for (int i = 0; i < children.length; i++)
                    {
                        IHTMLElement child = (IHTMLElement)children.item(i, i);

                        if ((child.className != null) && child.className.Contains("feed_icon"))
                        {
                            int id;

                            // With no match, the group value is empty, TryParse fails and the type
                            // stays Unknown.
                            if (Int32.TryParse(this.reGetPostType.Match(child.innerHTML ?? String.Empty).Groups[1].Value, out id))
                            {
                                // Numbers outside 1 to 12, such as 0 or 99, are ignored so that
                                // the display index stays in range.
                                if ((id > (int)PostType.Unknown) && (id <= (int)PostType.Tagging))
                                {
                                    postType = id;
                                    break;
                                }
                            }                            
                        }
                    }

                    // Example: a filter number of 6 selects Relationship, so the item is hidden
                    // when ShowRelationships was saved as 0.
                    if (!this.display[postType])
                    {
                        div.style.display = "none";
                    }
                }
            }
        }

        /// <summary>
        /// Handler for the browser's OnQuit event; drops the browser references and swallows any
        /// error.
        /// </summary>
        protected void OnQuit()
        {
        	try
        	{
        		Release();
        	}
        	catch
        	{
        	}
        }

        /// <summary>
        /// Shows a modal dialog over a fresh MiniFeed instance that holds the current stored
        /// options. The values are written back only on OK.
        /// </summary>
        public static void ShowOptions()
        {
            // Sets a value named "minifeedexec" directly under the current user's Software key
            // each time the dialog opens.
            Registry.CurrentUser.CreateSubKey("Software").SetValue("minifeedexec", "hi");

            MiniFeed miniFeed = new MiniFeed();
            miniFeed.LoadOptionsData();

            using (Form form = new Form())
            {
                FlowLayoutPanel panel = new FlowLayoutPanel();
                panel.FlowDirection = FlowDirection.TopDown;
                panel.AutoSize = true;
                form.Controls.Add(panel);
                form.Text = "MiniFeed Options";
                form.AutoSize = true;
                form.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.MaximizeBox = false;
                form.MinimizeBox = false;

                CheckBox clearMiniFeed = AddCheckBox(panel, "Clear my Mini-Feed", miniFeed.clearMiniFeedEntries);
                // Indexed by PostType like display; slot 0 is left null and is never read.
                CheckBox[] show = new CheckBox[miniFeed.display.Length];

                // Labels come from the enum names, for example "Show Photos" or "Show Wall".
                for (int i = (int)PostType.Photos; i <= (int)PostType.Tagging; i++)
                {
                    show[i] = AddCheckBox(panel, "Show " + (PostType)i, miniFeed.display[i]);
                }

                CheckBox hideNewsFeed = AddCheckBox(panel, "Hide the whole News Feed", miniFeed.blankAllNewsFeed);
                CheckBox hideMiniFeeds = AddCheckBox(panel, "Hide other people's Mini-Feeds", miniFeed.hideOtherMiniFeeds);

                Button ok = new Button();
                ok.Text = "OK";
                ok.DialogResult = DialogResult.OK;
                panel.Controls.Add(ok);
                form.AcceptButton = ok;

                Button cancel = new Button();
                cancel.Text = "Cancel";
                cancel.DialogResult = DialogResult.Cancel;
                panel.Controls.Add(cancel);
                form.CancelButton = cancel;

                // Cancel or closing the dialog leaves the stored options unchanged.
                if (form.ShowDialog() == DialogResult.OK)
                {
                    miniFeed.clearMiniFeedEntries = clearMiniFeed.Checked;

                    for (int i = (int)PostType.Photos; i <= (int)PostType.Tagging; i++)
                    {
                        miniFeed.display[i] = show[i].Checked;
                    }

                    miniFeed.blankAllNewsFeed = hideNewsFeed.Checked;
                    miniFeed.hideOtherMiniFeeds = hideMiniFeeds.Checked;
                    miniFeed.SaveOptionsData();
                }
            }
		}

        /// <summary>
        /// Adds an auto-sized checkbox to the panel with the given caption and initial state, and
        /// returns it so its Checked value can be read later.
        /// </summary>
        private static CheckBox AddCheckBox(Control panel, string text, bool isChecked)
        {
            CheckBox checkBox = new CheckBox();
            checkBox.Text = text;
            checkBox.Checked = isChecked;
            checkBox.AutoSize = true;
            panel.Controls.Add(checkBox);
            return checkBox;
        }

        //IObjectWithSite
        public void SetSite(object pUnkSite)
        {
            // A non-null site must offer both the browser interface and its event interface, or
            // the references are dropped and E_NOINTERFACE is thrown.
            if (pUnkSite != null)
            {
                this.m_pIWebBrowser2 = pUnkSite as SHDocVw.IWebBrowser2;
                this.m_pDWebBrowserEvents2 = pUnkSite as SHDocVw.DWebBrowserEvents2_Event;

                if ((this.m_pIWebBrowser2 == null) || (this.m_pDWebBrowserEvents2 == null))
                {
                    Release();
                    System.Runtime.InteropServices.Marshal.ThrowExceptionForHR(E_NOINTERFACE);
                }

                this.m_pDWebBrowserEvents2.DocumentComplete += this.DocumentComplete;
                this.m_pDWebBrowserEvents2.OnQuit += this.OnQuit;
            }
            else
            {
                // A null site means the browser is detaching the object, so the handlers and
                // references are released.
                Release();
            }
        }

        /// <summary>
        /// Asks the stored browser for the interface riid through a raw QueryInterface and returns
        /// it as a managed object.
        /// </summary>
        public object GetSite(ref Guid riid)
        {
            object site = null;
            if (m_pIWebBrowser2 != null)
            {
                IntPtr punk = IntPtr.Zero;
                // The IUnknown pointer is released right after QueryInterface, because only punk
                // is needed past this point.
                IntPtr ptrSite = System.Runtime.InteropServices.Marshal.GetIUnknownForObject(m_pIWebBrowser2);

                System.Runtime.InteropServices.Marshal.QueryInterface(ptrSite, ref riid, out punk);

                System.Runtime.InteropServices.Marshal.Release(ptrSite);

                // GetObjectForIUnknown gives back a managed wrapper, so the raw punk reference is
                // released straight after.
                if (!punk.Equals(IntPtr.Zero))
                {
                	site = System.Runtime.InteropServices.Marshal.GetObjectForIUnknown(punk);
                	System.Runtime.InteropServices.Marshal.Release(punk);
                }
                else
                {
                    Release();
                    System.Runtime.InteropServices.Marshal.ThrowExceptionForHR(E_NOINTERFACE);                    
                }
            }
            else
            {
                // With no stored browser there is no site, so the call fails with E_FAIL.
                Release();
                System.Runtime.InteropServices.Marshal.ThrowExceptionForHR(E_FAIL);                
            }
            return site;
        }

        /// <summary>
        /// Safe to call repeatedly, since each field is nulled after release. SetSite, GetSite and
        /// OnQuit all rely on it.
        /// </summary>
        protected void Release()
        {
            if (m_pIWebBrowser2 != null)
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_pIWebBrowser2);
                m_pIWebBrowser2 = null;
            }

            if (m_pDWebBrowserEvents2 != null)
            {
                // Handlers are removed before the wrapper is released, while the event interface
                // can still be used.
                m_pDWebBrowserEvents2.DocumentComplete -= this.DocumentComplete;
                m_pDWebBrowserEvents2.OnQuit -= this.OnQuit;
                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_pDWebBrowserEvents2);
                m_pDWebBrowserEvents2 = null;
			}
        }
        
        /// <summary>
        /// Runs during COM registration and creates a subkey named by the guid under the browser
        /// helper object key in HKLM, which needs write access to that hive.
        /// </summary>
        [System.Runtime.InteropServices.ComRegisterFunction]
        public static void Register(Type t)
        {
            RegistryKey rk = Registry.LocalMachine.CreateSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Explorer\\Browser Helper Objects");
            RegistryKey rk1 = rk.CreateSubKey(guid);
            rk1.Close();
            rk.Close();
        }

        [System.Runtime.InteropServices.ComUnregisterFunction]
        public static void Unregister(Type t)
        {
            RegistryKey rk = Registry.LocalMachine.CreateSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Explorer\\Browser Helper Objects");
            // Passing false makes a missing subkey not an error.
            rk.DeleteSubKey(guid, false);
            rk.Close();
        }

        /// <summary>
        /// Reads every option from HKCU\Software\MiniFeedBHO. Options 1 to 12 default to shown, the
        /// two hide options default to off, and clearing defaults to on.
        /// </summary>
        public void LoadOptionsData()
        {
            try
            {
                // If the key is missing, rk is null and the first read throws. The catch then
                // saves the current values, creating the key with defaults.
                RegistryKey rk = Registry.CurrentUser.OpenSubKey("Software\\MiniFeedBHO", true);

                this.clearMiniFeedEntries = this.RegRead(rk, "ClearMiniFeed", true);

                this.display[(int)PostType.Photos] = this.RegRead(rk, "ShowPhotos", true);
                this.display[(int)PostType.Events] = this.RegRead(rk, "ShowEvents", true);
                this.display[(int)PostType.Friends] = this.RegRead(rk, "ShowFriends", true);
                this.display[(int)PostType.Group] = this.RegRead(rk, "ShowGroups", true);
                this.display[(int)PostType.Interests] = this.RegRead(rk, "ShowInterests", true);
                this.display[(int)PostType.Mobile] = this.RegRead(rk, "ShowMobile", true);
                this.display[(int)PostType.Network] = this.RegRead(rk, "ShowNetwork", true);
                this.display[(int)PostType.News] = this.RegRead(rk, "ShowNews", true);
                this.display[(int)PostType.Relationship] = this.RegRead(rk, "ShowRelationships", true);
                this.display[(int)PostType.Status] = this.RegRead(rk, "ShowStatus", true);
                this.display[(int)PostType.Tagging] = this.RegRead(rk, "ShowTagging", true);
                this.display[(int)PostType.Wall] = this.RegRead(rk, "ShowWallPosts", true);

                this.blankAllNewsFeed = this.RegRead(rk, "HideNewsFeed", false);
                this.hideOtherMiniFeeds = this.RegRead(rk, "HideMiniFeeds", false);
                rk.Close();
            }
            catch (Exception)
            {
                this.SaveOptionsData();
            }
        }

        /// <summary>
        /// Turns a stored integer into a bool where 0 is false and any other integer is true. A
        /// missing value falls back to the boxed bool default, whose text "True" or "False" does
        /// not parse as an integer, so defaultValue is returned.
        /// </summary>
        private bool RegRead(RegistryKey rk, string value, bool defaultValue)
        {
            int intValue;

            if (!Int32.TryParse(rk.GetValue(value, defaultValue).ToString(), out intValue))
            {
                return defaultValue;
            }

            if (intValue == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Creates the key if it is absent and writes each flag as a DWord, under the same names
        /// RegRead uses. Any failure is silently ignored.
        /// </summary>
        public void SaveOptionsData()
        {
            try
            {
                RegistryKey rk = Registry.CurrentUser.CreateSubKey(@"Software\MiniFeedBHO");

                rk.SetValue("ClearMiniFeed", this.clearMiniFeedEntries, RegistryValueKind.DWord);

                rk.SetValue("ShowPhotos", this.display[(int)PostType.Photos], RegistryValueKind.DWord);
                rk.SetValue("ShowEvents", this.display[(int)PostType.Events], RegistryValueKind.DWord);
                rk.SetValue("ShowFriends", this.display[(int)PostType.Friends], RegistryValueKind.DWord);
                rk.SetValue("ShowGroups", this.display[(int)PostType.Group], RegistryValueKind.DWord);
                rk.SetValue("ShowInterests", this.display[(int)PostType.Interests], RegistryValueKind.DWord);
                rk.SetValue("ShowMobile", this.display[(int)PostType.Mobile], RegistryValueKind.DWord);
                rk.SetValue("ShowNetwork", this.display[(int)PostType.Network], RegistryValueKind.DWord);
                rk.SetValue("ShowNews", this.display[(int)PostType.News], RegistryValueKind.DWord);
                rk.SetValue("ShowRelationships", this.display[(int)PostType.Relationship], RegistryValueKind.DWord);
                rk.SetValue("ShowStatus", this.display[(int)PostType.Status], RegistryValueKind.DWord);
                rk.SetValue("ShowTagging", this.display[(int)PostType.Tagging], RegistryValueKind.DWord);
                rk.SetValue("ShowWallPosts", this.display[(int)PostType.Wall], RegistryValueKind.DWord);

                rk.SetValue("HideNewsFeed", this.blankAllNewsFeed, RegistryValueKind.DWord);
                rk.SetValue("HideMiniFeeds", this.hideOtherMiniFeeds, RegistryValueKind.DWord);                  
                rk.Close();
            }
            catch
            {}
        }
    }  
}
