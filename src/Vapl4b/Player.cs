/*
 * Walks a VStory4's Steps by index. Load resets the state, Next and SelectChoice advance through
 * Forward, and Back moves to an earlier page without touching Status or History. The Current
 * properties read the step at _Index and give null, or an empty image array, when that step is a
 * selector, lies past the end, or nothing is loaded. History collects the filled-in text of each
 * page as it is reached. NeedToClean compares slot-0 image names with the previous page to flag a
 * scene change.
 */
using System.Collections.Generic;
using Vapl;

namespace Vapl4b
{
    /// <summary>
    /// Plays a story step by step: pages and selectors, forward and back.
    /// </summary>
    public class Player
    {
        public enum StatusType { UNLOAD, Playing, Finished }

        private VConfig _Config;
        private VStory4 _Story;
        private int _Index;

        public StatusType Status = StatusType.UNLOAD;

        /// <summary>
        /// The texts of the pages reached going forward.
        /// </summary>
        public List<string> History = new List<string>();

        /// <summary>
        /// The answered choice, -1 if none.
        /// </summary>
        public int Choiced = -1;

        public void SetConfig(VConfig config)
        {
            _Config = config;
        }

        public void Load(VStory4 story)
        {
            _Story = story;
            _Index = 0;
            Status = StatusType.Playing;
            Choiced = -1;
            History = new List<string>();
            // Load records the first step's text here, because Forward only records the steps
            // reached after it.
            AddHistory();
        }

        /// <summary>
        /// At a selector nothing happens: only SelectChoice goes on from there.
        /// </summary>
        public void Next()
        {
            if (Status != StatusType.Playing || CurrentSelector != null)
                return;

            Forward();
        }

        public void SelectChoice(int index)
        {
            // Only a selector step accepts a choice; the index is stored as given.
            if (CurrentSelector == null)
                return;

            Choiced = index;
            Forward();
        }

        /// <summary>
        /// The page before becomes current, selectors passed over; false on the first page.
        /// </summary>
        public bool Back()
        {
            // Example: with steps [page0, selector1, page2] and _Index 2, PageBefore gives 0. At
            // index 0 it gives -1, so Back returns false.
            int index = PageBefore(_Index);
            if (index < 0)
                return false;

            _Index = index;
            return true;
        }

        public void Destroy()
        {
            _Story = null;
            _Index = 0;
            Status = StatusType.UNLOAD;
        }

        public ArticleSelector CurrentSelector
        {
            get { return Current as ArticleSelector; }
        }

        public ArticleImage[] CurrentImages
        {
            get { return CurrentPage != null ? CurrentPage.Images : new ArticleImage[0]; }
        }

        public ArticleCamera CurrentCamera
        {
            get { return CurrentPage != null ? CurrentPage.Camera : null; }
        }

        public ArticleImage ParticlesImage
        {
            get { return CurrentPage != null ? CurrentPage.Particles : null; }
        }

        /// <summary>
        /// {first_name} and {last_name} read as the user's names.
        /// </summary>
        public ArticleText CurrentText
        {
            get
            {
                if (CurrentPage == null || CurrentPage.Text == null)
                    return null;
                // A new ArticleText is built on each read, so the page's own text keeps its
                // placeholders.
                return new ArticleText { Text = FillNames(CurrentPage.Text.Text) };
            }
        }

        public ArticleSound BgmMainSound
        {
            get { return CurrentPage != null ? CurrentPage.BgmMain : null; }
        }

        public ArticleSound BgmSubSound
        {
            get { return CurrentPage != null ? CurrentPage.BgmSub : null; }
        }

        public ArticleMovie CurrentMovie
        {
            get { return CurrentPage != null ? CurrentPage.Movie : null; }
        }

        /// <summary>
        /// A new scene: the first page, or a slot-0 image other than the page before's.
        /// </summary>
        public bool NeedToClean
        {
            get
            {
                if (CurrentPage == null)
                    return false;

                int before = PageBefore(_Index);
                if (before < 0)
                    return true;

                // The cast holds because PageBefore only returns indexes of ArticlePage steps. Two
                // pages with no slot-0 image compare null to null and give false.
                return ImageName((ArticlePage)_Story.Steps[before]) != ImageName(CurrentPage);
            }
        }

        public string CurrentPointerString
        {
            get { return "step " + (_Index + 1) + "/" + (_Story != null ? _Story.Steps.Count : 0); }
        }

        private Unit Current
        {
            get
            {
                // _Index equals Steps.Count after Forward passes the last step, so Current is null
                // once Status is Finished.
                if (_Story == null || _Index >= _Story.Steps.Count)
                    return null;
                return _Story.Steps[_Index];
            }
        }

        private ArticlePage CurrentPage
        {
            get { return Current as ArticlePage; }
        }

        private void Forward()
        {
            _Index++;
            // Running past the end adds nothing to History.
            if (_Index >= _Story.Steps.Count)
            {
                Status = StatusType.Finished;
                return;
            }
            AddHistory();
        }

        private void AddHistory()
        {
            ArticleText text = CurrentText;
            if (text != null)
                History.Add(text.Text);
        }

        private int PageBefore(int index)
        {
            for (int i = index - 1; i >= 0; i--)
            {
                if (_Story.Steps[i] is ArticlePage)
                    return i;
            }
            return -1;
        }

        private static string ImageName(ArticlePage page)
        {
            // No images, or an empty slot 0, counts as no name.
            if (page.Images.Length == 0 || page.Images[0] == null)
                return null;
            return page.Images[0].Name;
        }

        private string FillNames(string text)
        {
            // SetConfig must come before Load: Load calls AddHistory, which calls CurrentText and
            // then this method, whenever the first step is a page with text.
            return text.Replace("{first_name}", _Config.UserFirstName).Replace("{last_name}", _Config.UserLastName);
        }
    }
}
