// Stand-in for DotNetSeleniumExtras.WaitHelpers, which is not served here:
// only the condition that MainWindow.xaml.cs waits on, written from its caller.
using OpenQA.Selenium;
using System;
using System.Collections.ObjectModel;

namespace SeleniumExtras.WaitHelpers
{
    /// <summary>
    /// Conditions for WebDriverWait.Until
    /// </summary>
    public static class ExpectedConditions
    {
        /// <summary>The elements that locator finds once there is at least one, else null, so that the wait goes on polling</summary>
        public static Func<IWebDriver, ReadOnlyCollection<IWebElement>> PresenceOfAllElementsLocatedBy(By locator)
        {
            return driver =>
            {
                ReadOnlyCollection<IWebElement> elements = driver.FindElements(locator);
                return elements.Count > 0 ? elements : null;
            };
        }
    }
}
