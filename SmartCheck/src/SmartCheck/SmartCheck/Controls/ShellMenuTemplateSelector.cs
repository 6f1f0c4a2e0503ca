/*
 * Supplies the item templates for a shell menu list: the selector hands out one of two label
 * templates depending on whether the bound item is a Group or a Menu, both of which are Labels
 * that only carry text. The two templates build the same 15-point label, colored with the tertiary
 * style color, and bind its Text to the item's Text.
 */
using SmartCheck.Resources.Styles;
using System;
using Xamarin.Forms;

namespace SmartCheck.Controls
{
    public class ShellMenuTemplateSelector : DataTemplateSelector
    {
        private readonly DataTemplate groupTemplate, menuTemplate;
        public ShellMenuTemplateSelector()
        {
            groupTemplate = new DataTemplate(() => new Label { HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start, HorizontalTextAlignment = TextAlignment.Start, VerticalTextAlignment = TextAlignment.Center, FontSize = 15, TextColor = Styles.TertiaryColor, AutomationId = Styles.AccentColor.ToString() });
            menuTemplate = new DataTemplate(() => new Label { HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start, HorizontalTextAlignment = TextAlignment.Start, VerticalTextAlignment = TextAlignment.Center, FontSize = 15, TextColor = Styles.TertiaryColor, AutomationId = Styles.AccentColor.ToString() });
            // Setting the binding on the template applies it to each label the template creates,
            // so that label shows the Text of its own binding context.
            groupTemplate.SetBinding(Label.TextProperty, new Binding("Text"));
            menuTemplate.SetBinding(Label.TextProperty, new Binding("Text"));
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject bindable)
        {
            switch (item)
            {
                case Group _:
                    return groupTemplate;
                case Menu _:
                    return menuTemplate;
                default:
                    // Any other item, null included, throws here, so every item in the bound
                    // source must be a Group or a Menu.
                    throw new Exception("Bad template!");
            }
        }
    }

    public class Group : Label
    {
        public Group(string text)
        {
            this.Text = text;
        }
    }

    public class Menu : Label
    {
        public Menu(string text)
        {
            this.Text = text;
        }
    }
}
