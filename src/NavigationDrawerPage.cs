/*
 * Builds a slide-out menu page: a fixed header with a black strip and logo, then a scrollable list
 * of category rows whose subcategories sit in hidden submenus beneath them. initUi creates every
 * row and records its row stacks, labels and submenu stacks in the page's lists, which the tap
 * handlers later walk to reset colours and highlight the tapped row. Tapping a category without
 * children or a subcategory publishes that Category through MessagingCenter. Tapping a category
 * with children opens its submenu and closes all others. While the page is shown, a "Dashboard
 * Tapped" message from NewsByCategoryPage rebuilds the whole menu, dropping any highlight or open
 * submenu.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
namespace Quaveno
{
    public class NavigationDrawerPage : ContentPage
    {
        static string TAG = "NavigationDrawerPage";
        /// <summary>
        /// The row lists hold the inner horizontal stacks that take taps and the highlight
        /// background; childStackLayoutList holds one submenu stack per named category, in drawer
        /// order.
        /// </summary>
        List<StackLayout> postStackLayoutList, subPostStackLayoutList, childStackLayoutList;
        List<BoxView> postSelectorList, subPostSelectorList;
        List<Label> postLabelList, subPostLabelList;
        /// <summary>
        /// Kept so that each rebuild starts from the same category data passed to the constructor.
        /// </summary>
        List<Category> categoryList;

        /// <summary>
        /// initUi must run after the lists are created, because it clears and then fills them.
        /// </summary>
        public NavigationDrawerPage(List<Category> categoryList)
        {
            Title = "Sample News";
            BackgroundColor = Color.FromHex("0789C0");
            postStackLayoutList = new List<StackLayout>();
            postLabelList = new List<Label>();
            subPostStackLayoutList = new List<StackLayout>();
            subPostLabelList = new List<Label>();
            childStackLayoutList = new List<StackLayout>();
            postSelectorList = new List<BoxView>();
            subPostSelectorList = new List<BoxView>();
            this.categoryList = categoryList;
            initUi();
        }

        void initUi()
        {
            // A rebuild tracks only the rows it makes.
            postStackLayoutList.Clear();
            postLabelList.Clear();
            subPostStackLayoutList.Clear();
            subPostLabelList.Clear();
            childStackLayoutList.Clear();
            // i advances for every category, including skipped ones, so categoryList[i] is always
            // the element the loop is on.
            int i = 0;
            int fontSize = 0, heightDp = 0;
            // Phones get size 18 text and a 60-unit logo height; every other idiom gets 24 and 80.
            if (Device.Idiom == TargetIdiom.Phone)
            {
                fontSize = 18;
                heightDp = 60;
            }
            else
            {
                fontSize = 24;
                heightDp = 80;
            }

            StackLayout categoryListStack = new StackLayout()
            {
                Padding = new Thickness(0, 8, 0, 10),
                Spacing = 0
            };

            int titleHeight = GetHeightWidthHelper.pxToDp(108);
            // Width-to-height ratio of the logo after converting both pixel sizes; Math.Ceiling
            // below rounds it up, so a ratio of 4.7 on a phone requests 60 × 5 = 300 units of
            // width, and AspectFit keeps the image from stretching into the extra space.
            double logoAspectRatio = (double)GetHeightWidthHelper.pxToDp(512) / titleHeight;
            // OnPlatform takes the iOS, Android and Windows Phone values in that order, so Windows
            // Phone gets a null source and shows no logo.
            Image drawerHeaderImage = new Image
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = (heightDp * Math.Ceiling(logoAspectRatio)),
                HeightRequest = heightDp,
                Source = Device.OnPlatform("images/ic_logo.png", "ic_logo.png", null),
                Aspect = Aspect.AspectFit
            };

            BoxView line = new BoxView { Color = Color.White, HeightRequest = 10 };

            StackLayout headerStack = new StackLayout
            {
                Children = {
                    new StackLayout () {
                        // Black strip 24 units high above the white band that holds the logo.
                        HeightRequest = 24,
                        BackgroundColor = Color.Black
                    },
                    new StackLayout {
                        Padding = new Thickness (0, 16),
                        BackgroundColor = Color.White,
                        Children = {
                            drawerHeaderImage
                        }
                    }
                }
            };

            foreach (Category category in categoryList)
            {
                // A category with a null English name gets no row and no submenu, and is never
                // added to the tracking lists.
                if (category.nepalias_en != null)
                {
                    Label postLabel = new Label
                    {
                        Text = categoryList[i].nepalias_en,
                        TextColor = Color.White,
                        FontSize = fontSize
                    };
                    BoxView postSelector = new BoxView
                    {
                        Color = Color.FromHex("FC624E"),
                        HorizontalOptions = LayoutOptions.End,
                        WidthRequest = 10,
                        IsVisible = false
                    };
                    // The inner stack is both the tap target and the part recoloured on selection;
                    // postStack only wraps it for placement in the drawer.
                    StackLayout postStackInner = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Padding = new Thickness(40, 8, 16, 8),
                        Children = { postLabel }
                    };
                    StackLayout postStack = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children = { postStackInner },
                        Padding = new Thickness(0),
                        Spacing = 0
                    };
                    // child is read without a null check, so every named category needs a non-null
                    // child list, even if empty.
                    if (category.child.Count > 0)
                    {
                        Image expandArrow = new Image
                        {
                            HorizontalOptions = LayoutOptions.EndAndExpand,
                            VerticalOptions = LayoutOptions.Center,
                            Source = Device.OnPlatform("images/ic_expand_arrow.png", "ic_expand_arrow.png", null),
                            Aspect = Aspect.AspectFit
                        };
                        postStackInner.Children.Add(expandArrow);
                    }

                    // Both lists gain one entry per named category, so a row and its label share
                    // the same index.
                    postStackLayoutList.Add(postStackInner);
                    postLabelList.Add(postLabel);

                    /* Sub Menu Items */
                    StackLayout childStack = new StackLayout
                    {
                        Padding = new Thickness(0),
                        IsVisible = false
                    };
                    TapGestureRecognizer postGestureRecognizer = new TapGestureRecognizer();
                    List<Category> subCategories = category.child;
                    if (subCategories.Count > 0)
                    {
                        // Iterates over a copy of the child list taken at this point.
                        foreach (Category subcategory in subCategories.ToList())
                        {
                            TapGestureRecognizer subTapGestureRecognizer = new TapGestureRecognizer();
                            // A subcategory with a null name still gets a row, labelled "- ".
                            Label subPostLabel = new Label
                            {
                                Text = "- " + subcategory.nepalias_en,
                                TextColor = Color.White,
                                FontSize = fontSize
                            };
                            BoxView subPostSelector = new BoxView
                            {
                                Color = Color.FromHex("FC624E"),
                                HorizontalOptions = LayoutOptions.End,
                                WidthRequest = 10,
                                IsVisible = false
                            };
                            StackLayout subPostStack = new StackLayout
                            {
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                Padding = new Thickness(50, 8, 0, 8),
                                Children = { subPostLabel }
                            };
                            StackLayout subPostStackInner = new StackLayout
                            {
                                Orientation = StackOrientation.Horizontal,
                                Children = { subPostStack },
                                Padding = new Thickness(0),
                                Spacing = 0
                            };

                            // Resets every subcategory row to the drawer blue and greys the tapped
                            // one; then clears all top-level highlights and label colours, whites
                            // every subcategory label and turns only this one blue, so at most one
                            // row in the whole drawer looks selected.
                            subTapGestureRecognizer.Tapped += (s, e) =>
                            {
                                foreach (StackLayout stackLayout in subPostStackLayoutList)
                                {
                                    stackLayout.BackgroundColor = Color.FromHex("0789C0");
                                    if (subPostStack.Equals(stackLayout))
                                    {
                                        subPostStack.BackgroundColor = Color.FromHex("e8e8e8");

                                        foreach (StackLayout substackLayout in postStackLayoutList)
                                        {
                                            substackLayout.BackgroundColor = Color.FromHex("0789C0");
                                            foreach (Label label in postLabelList)
                                            {
                                                label.TextColor = Color.White;
                                            }
                                        }
                                        foreach (Label label in subPostLabelList)
                                        {
                                            label.TextColor = Color.White;
                                            if (label.Equals(subPostLabel))
                                            {
                                                subPostLabel.TextColor = Color.FromHex("0789C0");
                                            }
                                        }
                                    }

                                }
                                
                                // Sent on every tap, even when this subcategory is already
                                // highlighted.
                                MessagingCenter.Send<NavigationDrawerPage, Category>(this, "subNewsType Tapped", subcategory);
                            };
                            subPostStack.GestureRecognizers.Add(subTapGestureRecognizer);

                            subPostStackLayoutList.Add(subPostStack);
                            subPostLabelList.Add(subPostLabel);
                            childStack.Children.Add(subPostStackInner);
                        
                        }
                    }
                    // Added even when empty, so the submenu toggle below sees one stack per named
                    // category.
                    childStackLayoutList.Add(childStack);
                    // Each row is followed directly by its own submenu, so an opened submenu
                    // appears just under its parent.
                    categoryListStack.Children.Add(postStack);
                    categoryListStack.Children.Add(childStack);

                    // The handler captures this iteration's category, row, label and submenu, so
                    // each row reacts only for itself.
                    postGestureRecognizer.Tapped += (s, e) =>
                    {
                        // Only categories without children can be selected; a category with
                        // children just toggles its submenu and keeps its current colours.
                        if (category.child.Count == 0)
                        {
                            // Same pattern as the subcategory handler: reset all rows, grey the
                            // tapped one, clear subcategory highlights, then make only this label
                            // blue.
                            foreach (StackLayout stackLayout in postStackLayoutList)
                            {
                                stackLayout.BackgroundColor = Color.FromHex("0789C0");
                                if (postStackInner.Equals(stackLayout))
                                {
                                    postStackInner.BackgroundColor = Color.FromHex("e8e8e8");
                                    foreach (StackLayout substackLayout in subPostStackLayoutList)
                                    {
                                        substackLayout.BackgroundColor = Color.FromHex("0789C0");
                                        foreach (Label subLabel in subPostLabelList)
                                        {
                                            subLabel.TextColor = Color.White;
                                        }
                                    }
                                    foreach (Label label in postLabelList)
                                    {
                                        label.TextColor = Color.White;
                                        if (label.Equals(postLabel))
                                        {
                                            postLabel.TextColor = Color.FromHex("0789C0");
                                        }
                                    }
                                }
                            }
                        }
                        // Categories without children publish their Category and stop here, so the
                        // submenu code below runs only for categories with children.
                        if (category.child.Count == 0)
                        {
                            MessagingCenter.Send<NavigationDrawerPage, Category>(this, "newsType Tapped", category);
                            return;
                        }

                        // Acts as an accordion: the tapped submenu flips between shown and hidden,
                        // and every other submenu is hidden, so at most one is open.
                        foreach (StackLayout stackLayout in childStackLayoutList)
                        {
                            if (childStack.Equals(stackLayout))
                                childStack.IsVisible = ! childStack.IsVisible;
                            else
                                stackLayout.IsVisible = false; 
                        }
                    };
                    postStackInner.GestureRecognizers.Add(postGestureRecognizer);
                }
                i++;
            }

            // Only the category list sits in the ScrollView, so the header stays in place while
            // the menu scrolls.
            StackLayout menuStackInner = new StackLayout
            {
                Padding = new Thickness(0),
                Spacing = 0,
                Children = { 
                    headerStack, 
                    new ScrollView{ 
                        Content = categoryListStack
                    }
                }
            };

            // Replacing Content on a rebuild discards the old rows along with their highlight and
            // open state.
            Content = menuStackInner;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Subscribed only while the page is shown, so a "Dashboard Tapped" message sent while
            // it is hidden does not rebuild the menu.
            MessagingCenter.Subscribe<NewsByCategoryPage, string>(this, "Dashboard Tapped", (sender, arg) =>
            {
                initUi();
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Pairs with the subscription in OnAppearing, so repeated appear and disappear cycles
            // keep at most one active handler.
            MessagingCenter.Unsubscribe<NewsByCategoryPage, string>(this, "Dashboard Tapped");
        }
    }
}
