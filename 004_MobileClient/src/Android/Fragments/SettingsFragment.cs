/*
 * Shows a preference screen with an "appoverview" checkbox and one clickable entry for each button
 * of a SettingsController, which is looked up in DataCache by the "controllerid" argument. The
 * checkbox mirrors ApplicationManager.Settings.AppOverview: on creation, ReadSettings copies the
 * in-memory value into the shared preferences, and every preference change runs WriteSettings,
 * which copies the value back and saves the settings to the local database.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Preferences;
using MobileClient.Core;
using MobileClient.Core.Resources;
using MobileClient.Core.Controllers;

namespace MobileClient.Android.Fragments
{
  public class SettingsFragment : PreferenceFragment, ISharedPreferencesOnSharedPreferenceChangeListener
  {
    private SettingsController controller;

    public override void OnCreate(Bundle savedInstanceState)
    {
      base.OnCreate(savedInstanceState);

      this.controller = DataCache.GetObject<SettingsController>(Arguments.GetString("controllerid"));

      PreferenceScreen = this.PreferenceManager.CreatePreferenceScreen(this.Activity);
      PreferenceScreen.Title = CoreResources.settings;
      PreferenceScreen.SharedPreferences.RegisterOnSharedPreferenceChangeListener(this);

      // Runs before the checkbox is added, so the preference keyed "appoverview" finds the current
      // setting when it is attached.
      this.ReadSettings(PreferenceScreen.SharedPreferences);

      {
        var preference = new CheckBoxPreference(this.Activity);
        preference.Title = CoreResources.appoverview;
        preference.Key = "appoverview";
        PreferenceScreen.AddPreference(preference);
      }

      foreach (var item in controller.Buttons)
      {
        CoreButton thisButton = item;
        var preference = new Preference(this.Activity);
        preference.Title = item.Title;
        // The loop variable is copied, so each click handler invokes its own button.
        preference.PreferenceClick += (s, e) => thisButton.Invoke();
        PreferenceScreen.AddPreference(preference);
      }
    }

    private void ReadSettings(ISharedPreferences sharedPreferences)
    {
      if (sharedPreferences == null)
        throw new ArgumentNullException("sharedPreferences");

      try
      {
        ISharedPreferencesEditor editor = sharedPreferences.Edit();
        editor.PutBoolean("appoverview", ApplicationManager.Settings.AppOverview);
        editor.Apply();
      }
      catch (Exception ex)
      {
        ApplicationManager.Current.ErrorService.HandleException(ex, true);
      }
    }

    private void WriteSettings(ISharedPreferences sharedPreferences)
    {
      if (sharedPreferences == null)
        throw new ArgumentNullException("sharedPreferences");

      try
      {
        // update inmemory settings
        ApplicationManager.Settings.AppOverview = sharedPreferences.GetBoolean("appoverview", ApplicationManager.Settings.AppOverview);

        // save to the database
        using (var connection = ApplicationManager.globalConnectionFactory.CreateLocalConnection())
          ApplicationManager.Settings.Save(connection);
      }
      catch (Exception ex)
      {
        ApplicationManager.Current.ErrorService.HandleException(ex, true);
      }
    }

    public void OnSharedPreferenceChanged(ISharedPreferences sharedPreferences, string key)
    {
      // The key is not checked: any change writes all the settings.
      WriteSettings(sharedPreferences);
    }
  }
}
