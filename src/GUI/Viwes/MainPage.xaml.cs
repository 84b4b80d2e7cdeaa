using Microsoft.Maui.Controls.Shapes;
using System.Xml.Serialization;
using CommunityToolkit.Maui.Storage;
using System.Text.Json;
using System.Numerics;
using Microsoft.Maui.Layouts;
using System.ComponentModel.Design;
using System.Runtime.ConstrainedExecution;
using Microsoft.Maui.Platform;
using System;
using System.Diagnostics;
using BelvoFen.GUI.Controls;
using BelvoFen.Handlers.ViewModels;
using Mopups.Interfaces;

#if ANDROID
using Android.Content;
#endif

namespace BelvoFen.GUI.Viwes
{
     public partial class MainPage : ContentPage
     {

          internal readonly IFileSaver fileSaver;
          readonly IPopupNavigation popupNavigation;

          // All viewer logic lives in the view model; the page is its binding context.
          readonly MainPageViewModel viewModel;

          public SettingsDlg mSettingsDlg;

          // The drawing view's size after the last load (set by the view model).
          public double MinWidth, MinHeight, currentWidth, currentHeight;

          //__________ MainPage Design & Look _____________________

          public bool ColorSectionVisible
          {
               get => colorSectionsCtrPanel.IsVisible;
               set
               {
                    colorSectionsCtrPanel.IsVisible = value;
               }
          }

          int SectionId
          {
               set
               {

                    colorPickerPanel.SectionID = value;
               }
          }

          Color SectionColor
          {
               set
               {
                    colorPickerPanel.SelectedColor = value;
               }
          }

          //__________ MainPage Design & Look _____________________


          public MainPage(IFileSaver fileSaver, IPopupNavigation popupNavigation)
          {

               InitializeComponent();

               this.fileSaver = fileSaver;
               this.popupNavigation = popupNavigation;

               mSettingsDlg = new SettingsDlg();
               viewModel = new MainPageViewModel(this);
               BindingContext = viewModel;
          }

          private void GraphicsView_HandlerChanged(object? sender, EventArgs e)
          {
               return;
          }

          public void Slider_ValueChanged(object sender, ValueChangedEventArgs e)
          {
               viewModel.OnZoomSliderValueChanged(e.NewValue);

               GraphicsView_HandlerChanged(null, null);
               gdc.Invalidate();
          }

          /// <summary>
          /// Event handler for hiding the color picker panel.
          /// </summary>
          /// <param name="sender">The event sender.</param>
          /// <param name="e">The event arguments.</param>
          public void colorSectionHideBtn_Clicked(object sender, EventArgs e)
          {
               // Set the visibility of the color picker panel to false.
               ColorSectionVisible = false;
          }

          private void PinchGestureRecognizer_PinchUpdated(
              object? sender,
              PinchGestureUpdatedEventArgs e)
          {
              Debug.WriteLine($"PinchGestureRecognizer_PinchUpdated - Scale: {e.Scale}");
              viewModel.OnZoomTouchPadPinch(e);
          }

          private void OnPointerMoved(object? sender, PointerEventArgs e)
          {
              gdc.mPointerEventArgs = e;
              viewModel.OnPointerMoved(e);
          }

          private void OnPointerDoubleTapped(object? sender, DoubleTappedEventArgs e)
          {
              viewModel.OnPointerDoubleTapped(sender, e);
          }

          private void OnPointerEntered(object? sender, PointerEventArgs e)
          {
              Debug.WriteLine($"OnPointerEntered - Position: {e.GetPosition(gdc)}");
              gdc.mPointerEventArgs = e;
              viewModel.OnPointerEntered(e);
          }

          private void OnPointerExited(object? sender, PointerEventArgs e)
          {
              Debug.WriteLine($"OnPointerExited - Position: {e.GetPosition(gdc)}");
              gdc.mPointerEventArgs = e;
              viewModel.OnPointerExited(e);
          }

          private void OnPointerPressed(object? sender, PointerEventArgs e)
          {
              Debug.WriteLine($"OnPointerPressed - Position: {e.GetPosition(gdc)}");
              gdc.mPointerEventArgs = e;
              viewModel.OnPointerPressed(e);
          }

          private void OnPointerReleased(object? sender, PointerEventArgs e)
          {
              Debug.WriteLine($"OnPointerReleased - Position: {e.GetPosition(gdc)}");
              gdc.mPointerEventArgs = e;
              viewModel.OnPointerReleased(e);
          }

          public void OnAboutThreadsClicked(object? sender, EventArgs e)
          {
               Debug.WriteLine("Acknowledgments clicked!");
               Navigation.PushAsync(new AboutPage());
          }

          private void OnSettingsClicked(object? sender, EventArgs e)
          {
             SettingsPanel.IsVisible = !SettingsPanel.IsVisible;
          }

          private void PanGestureRecognizer_PanUpdated(object? sender, PanUpdatedEventArgs e)
          {
               viewModel.OnPanRecogninzed(sender, e);
          }

          private void sliderSwitchBtn_Clicked(object? sender, EventArgs e)
          {
               if (SettingsPanel.IsVisible == false)
               {
                    SettingsPanel.IsVisible = true;
               }

               if (mSlider.IsEnabled == false)
               {
                    mSlider.IsEnabled = true;
               }
               else
               {
                    mSlider.IsEnabled = false;
               }
          }

          private void colorPickerPanel_OnColorPick(object? sender, ColorSections e)
          {
               viewModel.colorPickerPanel_OnColorPick(e.SectionId, e.SectionColor);
               colorSectionsCollectionCtr.SelectedItem = null;

               GraphicsView_HandlerChanged(null, null);
               gdc.Invalidate();
          }

          private void colorPickerPanel_OnColorPickMoving(object? sender, ColorSections e)
          {
               // The section follows the bars only while the setting is on.
               if (mSettingsDlg.SectionColorChangeDuringPicker)
               {
                    viewModel.colorPickerPanel_OnColorPick(sender, e);
               }

               GraphicsView_HandlerChanged(null, null);
               gdc.Invalidate();
          }

          private void SectionTabItemCtr_OnSectionColorPick(object sender, ColorSections e)
          {
               Debug.WriteLine($"SectionTabItemCtr_OnSectionColorPick -- {e.SectionId}");

               colorSectionsCollectionCtr.SelectedItem = e;

               SectionTabItemCtr_OnSectionColorPick(e.SectionId, e.SectionColor);
          }


          public void SectionTabItemCtr_OnSectionColorPick(int _SectionId, Color _SectionColor)
          {
               SectionId = _SectionId;
               SectionColor = _SectionColor;

               ColorSectionVisible = true;
               viewModel.colorPickerPanel_SelectSection(_SectionId, true);
          }

          private void colorPickerPanelExitBtn_Clicked(object? sender, EventArgs e)
          {
               colorPickerPanelClose();
          }

          public void colorPickerPanelClose()
          {
               colorPickerPanel.SectionID = -1;

               ColorSectionVisible = false;
               viewModel.colorPickerPanel_SelectSection(-1, false);
          }

          private void OnOpenClicked(object? sender, EventArgs e)
          {
              viewModel.OnFileMenuOpenClicked(e);
          }

          private void OnSaveClicked(object? sender, EventArgs e)
          {
             viewModel.OnFileMenuSaveAsClicked(e);
          }

          private void OnSaveAsClicked(object? sender, EventArgs e)
          {
             viewModel.OnFileMenuSaveAsClicked(e);
          }

          private void OnImportlicked(object? sender, EventArgs e)
          {
               viewModel.OnFileMenuOpenClicked(e);
          }

          private void OnExportClicked(object? sender, EventArgs e)
          {
               viewModel.OnFileMenuExportClicked(e);
          }

          private void OnExitClicked(object? sender, EventArgs e)
          {
               Application.Current.Quit();
          }

          private void OnShowAllPointsClicked(object? sender, EventArgs e)
          {
              viewModel.OnShowPoints();
          }

          private void OnLanguagesClicked(object? sender, EventArgs e)
          {
          }

          private void OnEditorClicked(object? sender, EventArgs e)
          {
          }

          private void OnDigitizingClicked(object? sender, EventArgs e)
          {
          }

          private void OnManualClicked(object? sender, EventArgs e)
          {
               return;
          }

          private void OnSupportClicked(object? sender, EventArgs e)
          {
               return;
          }

          private void OnVideosClicked(object? sender, EventArgs e)
          {
          }

          private void PanGestureRecognizer_PanUpdated_1(object? sender, PanUpdatedEventArgs e)
          {
              switch (e.StatusType)
              {
                  case GestureStatus.Running:
                      colorSectionsCtrPanel.TranslationX = e.TotalX;
                      colorSectionsCtrPanel.TranslationY = e.TotalY;
                      break;

                  case GestureStatus.Completed:

                      if (colorSectionsCtrPanel.TranslationX > 750)
                      {
                          colorSectionsCtrPanel.IsVisible = false;

                          colorSectionsCtrPanel.TranslationY = 0;
                          colorSectionsCtrPanel.TranslationX = 0;
                          break;
                      }

                      if (colorSectionsCtrPanel.TranslationY < -500)
                      {
                          colorSectionsCtrPanel.IsVisible = false;

                          colorSectionsCtrPanel.TranslationY = 0;
                          colorSectionsCtrPanel.TranslationX = 0;
                          break;
                      }

                      if (colorSectionsCtrPanel.TranslationX < -750)
                      {
                          colorSectionsCtrPanel.IsVisible = false;

                          colorSectionsCtrPanel.TranslationY = 0;
                          colorSectionsCtrPanel.TranslationX = 0;
                          break;
                      }

                      if (colorSectionsCtrPanel.TranslationY + colorSectionsCtrPanel.Y > colorSectionsCollectionCtr.HeightRequest + 20)
                      {
                          if (colorSectionsCtrPanel.TranslationY > colorSectionsCollectionCtr.HeightRequest * 1.5)
                          {
                              colorSectionsCtrPanel.IsVisible = false;

                              colorSectionsCtrPanel.TranslationX = 0;
                              colorSectionsCtrPanel.TranslationY = 0;
                              break;
                          }
                      }
                      break;
              }
          }

          private void SettingsPanel_OnSectionSizeChange(object sender, double e)
          {
              colorSectionsCollectionCtr.HeightRequest = e;
          }


          private void PanGestureRecognizer_PanUpdated_2(object? sender, PanUpdatedEventArgs e)
          {
              switch (e.StatusType)
              {
                  case GestureStatus.Running:
                      SettingsPanel.TranslationX = e.TotalX;
                      SettingsPanel.TranslationY = e.TotalY;
                      break;

                  case GestureStatus.Completed:

                      if (SettingsPanel.TranslationX > 750)
                      {
                          //when the translation extends to the top part of pannel screen assigns the view to top
                          colorSectionsCtrPanel.TranslationX = -90;
                          colorSectionsCtrPanel.TranslationY = 25;
                          colorSectionsCtrPanel.Rotation = 90;
                          SettingsPanel.TranslationX = 0;
                          SettingsPanel.TranslationY = 0;
                          break;
                      }

                      if (SettingsPanel.TranslationY < -500)
                      {
                          //when the translation extends to the right side of pannel screen assigns the view to right
                          colorSectionsCtrPanel.TranslationX = -110;
                          colorSectionsCtrPanel.TranslationY = 21;
                          colorSectionsCtrPanel.Rotation = 270;
                          SettingsPanel.TranslationX = 0;
                          SettingsPanel.TranslationY = 0;
                          break;
                      }

                      if (SettingsPanel.TranslationX < -750)
                      {
                          //when the translation extends to the bottom part of pannel screen assigns the view to bottom
                          colorSectionsCtrPanel.TranslationX = -80;
                          colorSectionsCtrPanel.TranslationY = 27;
                          colorSectionsCtrPanel.Rotation = 0;
                          SettingsPanel.TranslationX = 0;
                          SettingsPanel.TranslationY = 0;
                          break;
                      }

                      if (SettingsPanel.TranslationY + SettingsPanel.Y > colorSectionsCollectionCtr.HeightRequest + 20)
                      {
                          if (SettingsPanel.TranslationY > colorSectionsCollectionCtr.HeightRequest * 1.5)
                          {
                              //when the translation extends to the left side of pannel screen assigns the view to left
                              colorSectionsCtrPanel.TranslationX = -75;
                              colorSectionsCtrPanel.TranslationY = 20;
                              colorSectionsCtrPanel.Rotation = 180;
                              SettingsPanel.TranslationX = 0;
                              SettingsPanel.TranslationY = 0;
                              break;
                          }
                      }

                      SettingsPanel.TranslationX = 0;
                      SettingsPanel.TranslationY = 0;
                      colorSectionsCtrPanel.IsVisible = true;

                      break;
              }
          }

          private void SettingsPanel_OnSectionOrientation(object sender, int e)
          {
              // 0 = Horizontal, 1 = Vertical.
              viewModel.RotateSectionsInner(e == 0);

              GraphicsView_HandlerChanged(gdc, default);
              gdc.Invalidate();
          }

          private void SettingsPanel_OnSectionReset(object sender, EventArgs e)
          {
              colorSectionsCollectionCtr.HeightRequest = 25;
              viewModel.RotateSectionsInner(true);

              colorSectionsCtrPanel.IsVisible = false;
          }
    }
}
