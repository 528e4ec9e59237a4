/*
 * Fills a package detail view. The package and host window go to the layout's view model, and the
 * view subscribes to the fetch helper's review and URL-info completion events. Reviews are
 * requested when the review checkbox is checked, and the host window's Closed event undoes the
 * subscriptions.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using EzMarket.WP7Tools.XapTools;

namespace EzMarket
{
    public partial class VitualXapDetailView : UserControl
    {
        /// <summary>
        /// Kept so the URL-info error path can close the host window.
        /// </summary>
        private VirtualXapWindow Container;

        public VitualXapDetailView()
        {
            InitializeComponent();
        }

        public void Initiate(EzXap xap, VirtualXapWindow container)
        {
            Container = container;
            // Declared before assignment so the Closed lambda captures the variable and can remove
            // the exact delegate assigned further down.
            EventHandler<FetchReviewCompletedEventArgs> reviewCompleted = null;
            // The package outlives the window, so its handlers are removed when the window closes.
            Container.Closed += (e, m) =>
            {
                xap.FetchHelper.FetchReviewCompleted -= reviewCompleted;
                xap.FetchHelper.FetchItemUrlInfoCompleted -= FetchHelper_FetchItemUrlInfoCompleted;
                // All three lambdas share this captured variable, so clearing it affects each of
                // them.
                xap = null;
            };
            (this.LayoutRoot.DataContext as VitualXapDetailViewModel).Initiate(xap, container);

            xap.FetchHelper.FetchReviewCompleted += reviewCompleted = (s, e) =>
            {
                this.listView_Review.ItemsSource = e.ReviewList;
                // For a null list the source is cleared and the loading text is left unchanged.
                if (e.ReviewList == null)
                    return;
                if (e.ReviewList.Count == 0)
                    this.txtBlock_LoadingReviews.Text = "目前尚无任何评价";
                else
                    this.txtBlock_LoadingReviews.Visibility = System.Windows.Visibility.Hidden;
            };
            this.chk_Review.Checked += (s, e) =>
            {
                // Each check of the box starts another review fetch.
                xap.FetchHelper.RunFetchReviewAsync(null);
            };
            xap.FetchHelper.FetchItemUrlInfoCompleted += FetchHelper_FetchItemUrlInfoCompleted;
        }

        private void FetchHelper_FetchItemUrlInfoCompleted(object sender, FetchInfoCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                MessageBox.Show("错误:\n" + e.Error.Message);
                // Closing the window also runs the Closed handler, which unsubscribes both fetch
                // events.
                Container.Close();
                return;
            }
            if (e.FetchedXap.ScreenshotsBitmapImageList != null)
            {
                // The loading-screenshots text hides on the collection's first change; a null list
                // leaves it showing.
                e.FetchedXap.ScreenshotsBitmapImageList.CollectionChanged += (w, m) =>
                {
                    this.txtBlock_LoadingSC.Visibility = System.Windows.Visibility.Hidden;
                };
            }
        }
    }
}
