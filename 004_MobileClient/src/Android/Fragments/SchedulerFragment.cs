/*
 * Shows the controller's appointments either in a month grid or in a week or single-day timeline,
 * with a date bar for stepping through time and overlay cards for switching modes. Both calendars
 * fetch their appointments through this fragment's data source methods, which ask the controller
 * for the events in a time range and read each CalendarEvent's title and times. The fields mode
 * and date are the shared state: SetMode chooses which calendar is visible, and SetDate aligns
 * both calendars to date and redraws the date bar. Every date change, whether from the arrows, a
 * tapped day or the Today card, goes through SetDate.
 */
using System;
using System.Collections;
using Android.OS;
using Resco.Controls.Calendar;
using Android.Views;
using Android.Widget;
using MobileClient.Core;
using MobileClient.Core.Resources;
using Android.Graphics;
using MobileClient.Core.Controllers;
using MobileClient.Android.Activities;
using MobileClient.Android.Fragments.Primitives;
using Android.Graphics.Drawables;
using Android.Runtime;

namespace MobileClient.Android.Fragments
{
  public class SchedulerFragment : MControllerFragment<SchedulerController>, IAppointmentDataSource
  {
    public enum CalendarMode
    {
      Month,
      Week,
      Day
    }

    private WeekCalendar weekCalendar;
    private MonthCalendar2 monthCalendar;
    private View dateBar;

    private CalendarMode mode;
    /// <summary>
    /// The day the user is on, always stored without a time of day; in Week mode it can be any day
    /// of the shown week, not only the first.
    /// </summary>
    private DateTime date;

    public override void OnCreate(Bundle savedInstanceState)
    {
      base.OnCreate(savedInstanceState);

      HasOptionsMenu = true;
    }

    public override View OnCreateViewOverride(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
      // Without a controller the fragment falls back to the base view instead of building the
      // calendars.
      if (Controller == null)
        return OnCreateView(inflater, container, savedInstanceState);

      try
      {
        // the main layout
        var mainLayout = new LinearLayout(Activity);
        mainLayout.Orientation = Orientation.Vertical;

        // the calendars
        var calendarLayout = new LinearLayout(Activity);
        calendarLayout.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);

        // In landscape the two calendars sit side by side with equal weight, and in portrait one
        // sits above the other; SetMode hides one of them with Gone, so the visible one gets the
        // whole area.
        if (Resources.Configuration.Orientation == global::Android.Content.Res.Orientation.Landscape)
        {
          calendarLayout.Orientation = Orientation.Horizontal;
        }
        else
        {
          calendarLayout.Orientation = Orientation.Vertical;
        }

        // calendars
        weekCalendar = new WeekCalendar(Activity);
        monthCalendar = new MonthCalendar2(Activity);

        weekCalendar.DataSource = this;
        weekCalendar.DateChanged += weekCalendar_DateChanged;
        weekCalendar.SelectionChanged += weekCalendar_SelectionChanged;
        monthCalendar.DataSource = this;
        // The month calendar reports date changes through the same handler, so a date change in
        // either calendar refreshes the date bar.
        monthCalendar.DateChanged += weekCalendar_DateChanged;
        monthCalendar.DateSelected += monthCalendar_DateSelected;

        dateBar = inflater.Inflate(Resource.Layout.calendarbar, calendarLayout, false);
        dateBar.FindViewById(Resource.Id.buttonPrevious).Click += (s, e) => MoveDate(-1);
        dateBar.FindViewById(Resource.Id.buttonNext).Click += (s, e) => MoveDate(+1);

        // build hierarchy
        mainLayout.AddView(dateBar);
        mainLayout.AddView(calendarLayout);

        calendarLayout.AddView(monthCalendar, new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent, 1.0f));
        calendarLayout.AddView(weekCalendar, new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent, 1.0f));

        // set content
        SetDate(DateTime.Now);
        ShowMonthCalendar(DateTime.Now);

        return mainLayout;
      }
      catch (Exception)
      {
      }

      return OnCreateView(inflater, container, savedInstanceState);
    }

    void weekCalendar_DateChanged(object sender, EventArgs e)
    {
      // the fragment is still active but is being finished or destroyed
      if (IsRemoving)
        return;

      RefreshDateBar();
    }

    private void RefreshDateBar()
    {
      string title;

      // Month mode titles the bar with the year-and-month pattern of the month calendar's own
      // date, while Week and Day use the long date of the stored day.
      switch (mode)
      {
        case CalendarMode.Month:
          title = this.monthCalendar.Date.ToString("y");
          break;

        case CalendarMode.Week:
        case CalendarMode.Day:
          title = this.date.ToString("D");
          break;

        default:
          title = null;
          break;
      }

      // date text view
      dateBar.FindViewById<TextView>(Resource.Id.textDate).Text = title;

      // week days
      var weekDays = dateBar.FindViewById<ViewGroup>(Resource.Id.layoutWeekHeader);
      if (this.mode == CalendarMode.Week)
      {
        weekDays.Visibility = ViewStates.Visible;
        // Fills the seven day headers from children 1 to 7 of the header layout and leaves child 0
        // alone; after SetDate, weekCalendar.Date is the week's first day, so header i+1 shows
        // that day plus i days, for example Mon 03 through Sun 09.
        for (int i = 0; i < 7; i++)
        {
          var day = weekCalendar.Date.AddDays(i);
          var header = weekDays.GetChildAt(i + 1);
          header.FindViewById<TextView>(Resource.Id.textWeekDayName).Text = day.ToString("ddd") + " ";
          header.FindViewById<TextView>(Resource.Id.textWeekDayDate).Text = day.ToString("dd");
        }
      }
      else
      {
        weekDays.Visibility = ViewStates.Gone;
      }
    }

    public override void OnCreateOverlayButtons(LayoutInflater inflater, ViewGroup container)
    {
      // The add card appears only when the controller allows new rows; the Today, Month, Week and
      // Day cards are always added, and base.OnCreateOverlayButtons runs after all of them.
      if (Controller.CanAdd)
      {
        var card = inflater.Inflate(Resource.Layout.actionitem, container, false);
        var icon = card.FindViewById<ImageView>(Resource.Id.buttonIcon);
        var label = card.FindViewById<TextView>(Resource.Id.buttonLabel);
        icon.SetImageDrawable(new IconDrawable2(Activity, "\uE772"));
        label.Text = CoreResources.addnew;
        card.SetBackgroundResource(Resource.Drawable.cardselector_mc_macro_col4);
        card.Click += (s, e) =>
        {
          Controller.AddRowCommand.Execute();
          ((MainActivity)Activity).HideOverlayMenu();
        };
        container.AddView(card);
      }

      {
        var card = inflater.Inflate(Resource.Layout.actionitem, container, false);
        var icon = card.FindViewById<ImageView>(Resource.Id.buttonIcon);
        var label = card.FindViewById<TextView>(Resource.Id.buttonLabel);
        icon.SetImageDrawable(new IconDrawable2(Activity, "\uE691"));
        label.Text = CoreResources.today;
        card.SetBackgroundResource(Resource.Drawable.cardselector_mc_gray);
        card.Click += (s, e) =>
        {
          SetDate(DateTime.Now);
          ((MainActivity)Activity).HideOverlayMenu();
        };
        container.AddView(card);
      }

      {
        var card = inflater.Inflate(Resource.Layout.actionitem, container, false);
        var icon = card.FindViewById<ImageView>(Resource.Id.buttonIcon);
        var label = card.FindViewById<TextView>(Resource.Id.buttonLabel);
        icon.SetImageDrawable(new IconDrawable2(Activity, "\uE692"));
        label.Text = CoreResources.month;
        card.SetBackgroundResource(Resource.Drawable.cardselector_mc_gray);
        card.Click += (s, e) =>
        {
          // Choosing the mode already shown does nothing; a switch keeps the stored date.
          if (this.mode != CalendarMode.Month)
            ShowMonthCalendar(this.date);
          ((MainActivity)Activity).HideOverlayMenu();
        };
        container.AddView(card);
      }

      {
        var card = inflater.Inflate(Resource.Layout.actionitem, container, false);
        var icon = card.FindViewById<ImageView>(Resource.Id.buttonIcon);
        var label = card.FindViewById<TextView>(Resource.Id.buttonLabel);
        icon.SetImageDrawable(new IconDrawable2(Activity, "\uE690"));
        label.Text = "Week";
        card.SetBackgroundResource(Resource.Drawable.cardselector_mc_gray);
        card.Click += (s, e) =>
        {
          if (this.mode != CalendarMode.Week)
            ShowWeekCalendar(this.date);
          ((MainActivity)Activity).HideOverlayMenu();
        };
        container.AddView(card);
      }

      {
        var card = inflater.Inflate(Resource.Layout.actionitem, container, false);
        var icon = card.FindViewById<ImageView>(Resource.Id.buttonIcon);
        var label = card.FindViewById<TextView>(Resource.Id.buttonLabel);
        icon.SetImageDrawable(new IconDrawable2(Activity, "\uE690"));
        label.Text = CoreResources.day;
        card.SetBackgroundResource(Resource.Drawable.cardselector_mc_gray);
        card.Click += (s, e) =>
        {
          if (this.mode != CalendarMode.Day)
            ShowDayCalendar(this.date);
          ((MainActivity)Activity).HideOverlayMenu();
        };
        container.AddView(card);
      }

      base.OnCreateOverlayButtons(inflater, container);
    }

    /// <summary>
    /// Moves by one unit of the current mode: a month, seven days or one day, with -1 from the
    /// previous button and +1 from the next button. AddMonths clamps to the end of the month, so
    /// one month forward from January 31 lands on February 28 or 29.
    /// </summary>
    private void MoveDate(int amount)
    {
      switch (this.mode)
      {
        case CalendarMode.Month:
          this.SetDate(this.date.AddMonths(amount));
          break;

        case CalendarMode.Week:
          this.SetDate(this.date.AddDays(amount * 7));
          break;

        case CalendarMode.Day:
          this.SetDate(this.date.AddDays(amount));
          break;

        default:
          break;
      }
    }

    private void SetDate(DateTime date)
    {
      date = date.Date;
      this.monthCalendar.Date = date;

      // The single-day setting is used in both Month and Day modes, so in those modes the week
      // calendar just gets the day itself.
      if (this.weekCalendar.IsDayCalendar)
      {
        this.weekCalendar.Date = date;
      }
      else
      {
        // In Week mode the week calendar must start on the culture's first weekday; with a Monday
        // start, a Thursday steps back three days. The loop ends within six steps, because any
        // seven consecutive days include that weekday.
        var firstDayOfWeek = System.Globalization.DateTimeFormatInfo.CurrentInfo.FirstDayOfWeek;

        var dt = date;
        while (dt.DayOfWeek != firstDayOfWeek)
          dt = dt.AddDays(-1);

        this.weekCalendar.Date = dt;
      }

      // The unaligned day is kept, so switching to Day mode shows the day the user picked rather
      // than the start of its week.
      this.date = date;
      this.RefreshDateBar();
    }

    private void SetMode(CalendarMode mode)
    {
      // IsDayCalendar is set before SetDate runs below, because SetDate reads it to decide whether
      // to align to the week start.
      switch (mode)
      {
        case CalendarMode.Month:
          dateBar.FindViewById(Resource.Id.layoutWeekHeader).Visibility = ViewStates.Gone;
          monthCalendar.Visibility = ViewStates.Visible;
          weekCalendar.Visibility = ViewStates.Gone;
          weekCalendar.IsDayCalendar = true;
          break;

        case CalendarMode.Week:
          dateBar.FindViewById(Resource.Id.layoutWeekHeader).Visibility = ViewStates.Visible;
          monthCalendar.Visibility = ViewStates.Gone;
          weekCalendar.Visibility = ViewStates.Visible;
          weekCalendar.IsDayCalendar = false;
          break;

        case CalendarMode.Day:
          dateBar.FindViewById(Resource.Id.layoutWeekHeader).Visibility = ViewStates.Gone;
          monthCalendar.Visibility = ViewStates.Gone;
          weekCalendar.Visibility = ViewStates.Visible;
          weekCalendar.IsDayCalendar = true;
          break;
      }

      // mode is assigned first because RefreshDateBar and SetDate both read it for the title and
      // the header visibility.
      this.mode = mode;
      this.RefreshDateBar();
      this.SetDate(this.date);
    }

    private void ShowDayCalendar(DateTime dateTime)
    {
      SetMode(CalendarMode.Day);
    }

    private void ShowWeekCalendar(DateTime dateTime)
    {
      SetMode(CalendarMode.Week);
    }

    private void ShowMonthCalendar(DateTime dateTime)
    {
      SetMode(CalendarMode.Month);
    }

    void weekCalendar_SelectionChanged(object sender, EventArgs e)
    {
      try
      {
        // Only CalendarEvent items are passed to the controller; the selection is cleared
        // afterwards, so no appointment stays selected.
        var selected = weekCalendar.SelectedItem as CalendarEvent;
        if (selected != null)
        {
          Controller.RowSelectedCommand.ExecuteIfPossible(selected.row);
          weekCalendar.SelectedItem = null;
        }
      }
      catch (Exception)
      {
      }
    }

    void monthCalendar_DateSelected(object sender, MonthCalendar2.DateSelectedEventArgs e)
    {
      try
      {
        // SetDate first gives the week calendar the tapped day while it is still in single-day
        // mode; ShowWeekCalendar then switches to week mode, and SetMode re-applies the date,
        // aligning the week calendar to the week that holds that day.
        SetDate(e.Date);
        ShowWeekCalendar(e.Date);
      }
      catch (Exception)
      {
      }
    }

    #region Datasource for calendars

    public AppointmentDrawingAttributes GetAppointmentDrawingAttributes(object appointment, out string title)
    {
      try
      {
        // No drawing attributes are supplied, only the title; an appointment that is not a
        // CalendarEvent leaves item null, the Title access throws, and the title falls back to
        // null.
        CalendarEvent item = appointment as CalendarEvent;
        title = item.Title;
        return null;
      }
      catch (Exception)
      {
        title = null;
        return null;
      }
    }

    public void GetAppointmentDuration(object appointment, out DateTime start, out DateTime end)
    {
      try
      {
        // When the appointment cannot be read, the result is a zero-length span at the current
        // time.
        CalendarEvent item = appointment as CalendarEvent;
        start = item.Start;
        end = item.End;
      }
      catch (Exception)
      {
        start = DateTime.Now;
        end = DateTime.Now;
      }
    }

    public IEnumerable GetAppointments(DateTime start, DateTime end)
    {
      try
      {
        // Any exception from the controller query yields null instead of a collection.
        return this.Controller.GetDatesWithTimeSliceSql(start, end);
      }
      catch (Exception)
      {
        return null;
      }
    }

    #endregion


  }
}
