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
using BelvoFen.Lib.ClassObjects.GUI.MainPage;
using Mopups.Interfaces;

#if ANDROID
using Android.Content;
#endif

namespace BelvoFen.GUI.Viwes
{
     public partial class MainPage : ContentPage
     {

          readonly IFileSaver fileSaver;
          readonly IPopupNavigation popupNavigation;

          //__________ MainPage Design & Look _____________________

          public bool ColorSectionVisible
          {
               set
               {
                    colorSectionsCtrPanel.IsVisible = value;
               }
          }

          int SectionId
          {
               set
               {

                    colorPickerPanel.SectionId_Selected = value;
               }
          }

          Color SectionColor
          {
               set
               {
                    colorPickerPanel.ControlColor = value;
               }
          }

          //__________ MainPage Design & Look _____________________


          public MainPage(IFileSaver fileSaver, IPopupNavigation popupNavigation)
          {

               InitializeComponent();

               this.fileSaver = fileSaver;
               this.popupNavigation = popupNavigation;

               if (Commands.AllCommands.Count == 0)
               {
                    Commands.AllCommands.Add(
                         new Commands("PointMode", this.OnPointModeClicked)
                    );

                    Commands.AllCommands.Add(
                         new Commands("PointEraser", this.OnPointEraserClicked)
                    );

                    Commands.AllCommands.Add(
                         new Commands("ShowAllPoints", this.OnShowAllPointsClicked)
                    );
               }

               THREAD_CYCLE.SectionLocationChangeEvent += () => colorPickerPanelClose();

               THREAD_CYCLE.sectionTabItemCtrColorChange += (id, color) => SectionTabItemCtr_OnSectionColorPick(id, color);
          }

          private void GraphicsView_HandlerChanged(object? sender, EventArgs e)
          {
               return;
          }

          void OnIncreaseSizeClicked(object sender, EventArgs e)
          {
               THREAD_CYCLE.FontSize += 1;
               UpdateSize();
          }

          void OnDecreaseSizeClicked(object sender, EventArgs e)
          {
               THREAD_CYCLE.FontSize -= 1;
               UpdateSize();
          }

          void UpdateSize()
          {
               sliders_and_statements.LabelFontSize.Text = THREAD_CYCLE.FontSize.ToString();
          }

          public void Slider_ValueChanged(object sender, ValueChangedEventArgs e)
          {
               // Ensure the slider updates the size based on its class (e.g., target a specific item)
               if (sender is Slider slider)
               {
                    var controlToAdjust = slider.StyleClass?.FirstOrDefault(); // Use StyleClass to differentiate
                    switch (controlToAdjust)
                    {
                         case "AdjustGridSize":
                              THREAD_CYCLE.SetLocalizationPixelSize(e.NewValue);
                              break;

                         case "AdjustFontSize":
                              THREAD_CYCLE.FontSystem = new MauiFontSystem();
                              THREAD_CYCLE.FontSize = (int)e.NewValue;
                              break;
                    }
               }

               if (THREAD_CYCLE.display_toast)
                    ToastDisplay.DisplayToast(e.NewValue.ToString());

               GraphicsView_HandlerChanged(null, null);
               gdc.InvalidateCanvas();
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
              if (sender is DrawingViewGestureRecognizer recognizer)
              {
                  recognizer.HandlePinch(e);
              }
          }

          private void OnPointerMoved(object? sender, PointerEventArgs e)
          {
              if (FileHelpers.DebugClass.display_prints)
              {
                  Debug.WriteLine($"OnPointerMoved - Position: {e.Position}");
              }
          }

          private void OnPointerDoubleTapped(object? sender, DoubleTappedEventArgs e)
          {
              Debug.WriteLine($"OnPointerDoubleTapped - Position: {e.Position}");

              Lib.Logic.Localizations.Localization localPoint = new(0, 0);

              if (Lib.Logic.Localizations.LocalizationHelpers.Check_If_Point_On_Screen())
              {
                  localPoint = Lib.Logic.Localizations.LocalizationHelpers.Find_Existing_Point(
                      e.Position.X,
                      e.Position.Y);
              }
              else
              {
                  Lib.Logic.Localizations.LocalizationHelpers.ResizeCanvasBy("Increase");
              }
          }

          private void OnPointerEntered(object? sender, PointerEventArgs e)
          {
              Debug.WriteLine($"OnPointerEntered - Position: {e.Position}");
          }

          private void OnPointerExited(object? sender, PointerEventArgs e)
          {
              Debug.WriteLine($"OnPointerExited - Position: {e.Position}");
          }

          private void OnPointerPressed(object? sender, PointerEventArgs e)
          {
              Debug.WriteLine($"OnPointerPressed - Position: {e.Position}");
          }

          private void OnPointerReleased(object? sender, PointerEventArgs e)
          {
              Debug.WriteLine($"OnPointerReleased - Position: {e.Position}");
          }

          public void OnAboutThreadsClicked(object? sender, EventArgs e)
          {
               Debug.WriteLine("Acknowledgments clicked!");
          }

          private void OnSettingsClicked(object? sender, EventArgs e)
          {
             SettingsPanel.IsVisible = !SettingsPanel.IsVisible;
          }

          private void PanGestureRecognizer_PanUpdated(object? sender, PanUpdatedEventArgs e)
          {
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
               if (THREAD_CYCLE.SectionId != e.ItemId)
               {
                    colorSectionsCollectionCtr.SelectedItem = null;
               }

               GraphicsView_HandlerChanged(null, null);
               gdc.InvalidateCanvas();
          }

          private void colorPickerPanel_OnColorPickMoving(object? sender, ColorSections e)
          {
               if (THREAD_CYCLE.SectionId != e.ItemId)
               {
                    colorSectionsCollectionCtr.SelectedItem = null;
               }

               GraphicsView_HandlerChanged(null, null);
               gdc.InvalidateCanvas();
          }

          private void SectionTabItemCtr_OnSectionColorPick(object sender, ColorSections e)
          {
               Debug.WriteLine($"SectionTabItemCtr_OnSectionColorPick -- {e.ItemId}");

               colorSectionsCollectionCtr.SelectedItem = e;

               SectionId = e.ItemId;

               SectionColor = e.Color;

               if (sender is DrawingView gdv)
               {
                    FileHelpers.IO.ColorSectionsInfoSaveData(THREAD_CYCLE.colorSections, localization_design.ColorSectionHeight);
                    GraphicsView_HandlerChanged(gdc, default);
                    gdv.InvalidateCanvas();
               }
          }


          public void SectionTabItemCtr_OnSectionColorPick(int _SectionId, Color _SectionColor)
          {
               if (THREAD_CYCLE.SectionId == _SectionId)
               {
                    colorPickerPanel.SectionId_Selected = _SectionId;
                    colorPickerPanel.ControlColor = _SectionColor;

                    ColorSectionVisible = true;
               }
               else
               {
                    ColorSectionVisible = false;
               }
          }

          private void colorPickerPanelExitBtn_Clicked(object? sender, EventArgs e)
          {
               colorPickerPanelClose();
          }

          public void colorPickerPanelClose()
          {
               colorPickerPanel.SectionId_Selected = -1;

               ColorSectionVisible = false;
          }

          private void OnNewClicked(object? sender, EventArgs e)
          {
               
             if (FileCreate.New())
             {
                 colorSectionsCollectionCtr.SelectedItem = null;
                 GraphicsView_HandlerChanged(null, null);
                 gdc.InvalidateCanvas();
             }
          }

          private void OnOpenClicked(object? sender, EventArgs e)
          {
              if (FileCreate.Open())
              {
                  colorSectionsCollectionCtr.SelectedItem = null;
                  GraphicsView_HandlerChanged(null, null);
                  gdc.InvalidateCanvas();
              }
          }

          private async void OnSaveClicked(object? sender, EventArgs e)
          {
             if (await FileCreate.Save())
             {
                 colorSectionsCollectionCtr.SelectedItem = null;
                 GraphicsView_HandlerChanged(null, null);
                 gdc.InvalidateCanvas();
             }
          }

          private async void OnSaveAsClicked(object? sender, EventArgs e)
          {
             if (await FileCreate.Save_As())
             {
                 colorSectionsCollectionCtr.SelectedItem = null;
                 GraphicsView_HandlerChanged(null, null);
                 gdc.InvalidateCanvas();
             }
          }

          private void OnCreateFontFileClicked(object? sender, EventArgs e)
          {
             if (FileCreate.Create_Font_File())
             {
                  colorSectionsCollectionCtr.SelectedItem = null;
                  GraphicsView_HandlerChanged(null, null);
                  gdc.InvalidateCanvas();
             }
          }

          private void OnImportlicked(object? sender, EventArgs e)
          {
               if (FileCreate.Import())
               {
                    colorSectionsCollectionCtr.SelectedItem = null;
                    GraphicsView_HandlerChanged(null, null);
                    gdc.InvalidateCanvas();
               }
          }

          private async void OnExportClicked(object? sender, EventArgs e)
          {
               if (await FileCreate.Export())
               {
                    colorSectionsCollectionCtr.SelectedItem = null;
                    GraphicsView_HandlerChanged(null, null);
                    gdc.InvalidateCanvas();
               }
          }

          private void OnExitClicked(object? sender, EventArgs e)
          {
               if (FileCreate.Exit())
               {
                    colorSectionsCollectionCtr.SelectedItem = null;
                    GraphicsView_HandlerChanged(null, null);
                    gdc.InvalidateCanvas();
               }
          }

          private void OnUndoClicked(object? sender, EventArgs e)
          {
               GUI.SaveState.Undo();
          }

          private void OnRedoClicked(object? sender, EventArgs e)
          {
               GUI.SaveState.Redo();
          }

          private void OnMarkAllClicked(object? sender, EventArgs e)
          {
            THREAD_CYCLE.SelectStitch();
          }

          private void OnSelectAllClicked(object? sender, EventArgs e)
          {
            THREAD_CYCLE.SelectPoint();
          }

          private void OnUnselectAllClicked(object? sender, EventArgs e)
          {
            THREAD_CYCLE.UnselectAll();
          }

          private void OnDeleteSelectedClicked(object? sender, EventArgs e)
          {
            THREAD_CYCLE.DeleteSelected();
          }

          private void OnShowAllPointsClicked(object? sender, EventArgs e)
          {
              if (THREAD_CYCLE.graph_mode == 0)
              {
                  localization_design.PointSize = 2;
              }
              else
              {
                  localization_design.PointSize = 0.0f;
              }
          }

          private void OnPointModeClicked(object? sender, EventArgs e)
          {
             THREAD_CYCLE.graph_mode = 0;
             localization_design.PointSize = 2.0f; // Set point visibility
          }

          private void OnPointEraserClicked(object? sender, EventArgs e)
          {
             THREAD_CYCLE.graph_mode = 1;
             localization_design.PointSize = 0.0f; // Hide points
          }

          private void OnShowStichModeClicked(object? sender, EventArgs e)
          {
             THREAD_CYCLE.graph_mode = 2;
             localization_design.PointSize = 0.0f; // Optionally hide points
          }

          private void OnShowBothModesClicked(object? sender, EventArgs e)
          {
             THREAD_CYCLE.graph_mode = 2;
             localization_design.PointSize = 2.0f; // Show both points and strokes
          }

          private void OnShowBackgroundClicked(object? sender, EventArgs e)
          {
             SaveState.normal_view_screen = !SaveState.normal_view_screen;
          }

          private void OnLanguagesClicked(object? sender, EventArgs e)
          {
          }

          private void OnNormalViewClicked(object? sender, EventArgs e)
          {
             SaveState.normal_view_screen = !SaveState.normal_view_screen;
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
                          localization_design.LocalizationHightLight = localization_design.PanelOrientation switch
                          {
                              // 0 = "left", 1 = "right", 2 = "top", 3 = "bottom"
                              0 => new Rect(0, 0, 20, localization_design.PageHeight - 40),
                              1 => new Rect(localization_design.PageWidth - 20, 0, 20, localization_design.PageHeight - 40),
                              2 => new Rect(0, 0, localization_design.PageWidth, 20),
                              3 => new Rect(0, localization_design.PageHeight - 60, localization_design.PageWidth, 20),
                              _ => new Rect(0, 0, localization_design.PageWidth, 20)
                          };

                          colorSectionsCtrPanel.TranslationY = 0;
                          colorSectionsCtrPanel.TranslationX = 0;
                          break;
                      }

                      if (colorSectionsCtrPanel.TranslationY < -500)
                      {
                          colorSectionsCtrPanel.IsVisible = false;
                          localization_design.LocalizationHightLight = localization_design.PanelOrientation switch
                          {
                              // 0 = "left", 1 = "right", 2 = "top", 3 = "bottom"
                              0 => new Rect(0, 0, 20, localization_design.PageHeight - 40),
                              1 => new Rect(localization_design.PageWidth - 20, 0, 20, localization_design.PageHeight - 40),
                              2 => new Rect(0, 0, localization_design.PageWidth, 20),
                              3 => new Rect(0, localization_design.PageHeight - 60, localization_design.PageWidth, 20),
                              _ => new Rect(0, 0, localization_design.PageWidth, 20)
                          };

                          colorSectionsCtrPanel.TranslationY = 0;
                          colorSectionsCtrPanel.TranslationX = 0;
                          break;
                      }

                      if (colorSectionsCtrPanel.TranslationX < -750)
                      {
                          colorSectionsCtrPanel.IsVisible = false;
                           localization_design.LocalizationHightLight = localization_design.PanelOrientation switch
                           {
                               // 0 = "left", 1 = "right", 2 = "top", 3 = "bottom"
                               0 => new Rect(0, 0, 20, localization_design.PageHeight - 40),
                               1 => new Rect(localization_design.PageWidth - 20, 0, 20, localization_design.PageHeight - 40),
                               2 => new Rect(0, 0, localization_design.PageWidth, 20),
                               3 => new Rect(0, localization_design.PageHeight - 60, localization_design.PageWidth, 20),
                               _ => new Rect(0, 0, localization_design.PageWidth, 20)
                           };

                          colorSectionsCtrPanel.TranslationY = 0;
                          colorSectionsCtrPanel.TranslationX = 0;
                          break;
                      }

                      if (colorSectionsCtrPanel.TranslationY + colorSectionsCtrPanel.Y > localization_design.ColorSectionHeight + 20)
                      {
                          if (colorSectionsCtrPanel.TranslationY > localization_design.ColorSectionHeight * 1.5)
                          {
                              colorSectionsCtrPanel.IsVisible = false;
                              localization_design.LocalizationHightLight = localization_design.PanelOrientation switch
                              {
                                  // 0 = "left", 1 = "right", 2 = "top", 3 = "bottom"
                                  0 => new Rect(0, 0, 20, localization_design.PageHeight - 40),
                                  1 => new Rect(localization_design.PageWidth - 20, 0, 20, localization_design.PageHeight - 40),
                                  2 => new Rect(0, 0, localization_design.PageWidth, 20),
                                  3 => new Rect(0, localization_design.PageHeight - 60, localization_design.PageWidth, 20),
                                  _ => new Rect(0, 0, localization_design.PageWidth, 20)
                              };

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
              localization_design.ColorSectionHeight = SettingsPanel.SectionHight;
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
                          localization_design.PanelOrientation = 2;
                          colorSectionsCtrPanel.TranslationX = -90;
                          colorSectionsCtrPanel.TranslationY = 25;
                          colorSectionsCtrPanel.Rotation = 90;
                          localization_design.LocalizationHightLight = new Rect(0, 0, localization_design.PageWidth, 20);
                          break;
                      }

                      if (SettingsPanel.TranslationY < -500)
                      {
                          //when the translation extends to the right side of pannel screen assigns the view to right
                          localization_design.PanelOrientation = 1;
                          colorSectionsCtrPanel.TranslationX = -110;
                          colorSectionsCtrPanel.TranslationY = 21;
                          colorSectionsCtrPanel.Rotation = 270;
                          localization_design.LocalizationHightLight = new Rect(localization_design.PageWidth - 20, 0, 20, localization_design.PageHeight - 40);
                          break;
                      }

                      if (SettingsPanel.TranslationX < -750)
                      {
                          //when the translation extends to the bottom part of pannel screen assigns the view to bottom
                          localization_design.PanelOrientation = 3;
                          colorSectionsCtrPanel.TranslationX = -80;
                          colorSectionsCtrPanel.TranslationY = 27;
                          colorSectionsCtrPanel.Rotation = 0;
                          localization_design.LocalizationHightLight = new Rect(0, localization_design.PageHeight - 60, localization_design.PageWidth, 20);
                          break;
                      }

                      if (SettingsPanel.TranslationY + SettingsPanel.Y > localization_design.ColorSectionHeight + 20)
                      {
                          if (SettingsPanel.TranslationY > localization_design.ColorSectionHeight * 1.5)
                          {
                              //when the translation extends to the left side of pannel screen assigns the view to left
                              localization_design.PanelOrientation = 0;
                              colorSectionsCtrPanel.TranslationX = -75;
                              colorSectionsCtrPanel.TranslationY = 20;
                              colorSectionsCtrPanel.Rotation = 180;
                              localization_design.LocalizationHightLight = new Rect(0, 0, 20, localization_design.PageHeight - 40);
                              break;
                          }
                      }

                      SettingsPanel.TranslationX = 0;
                      SettingsPanel.TranslationY = 0;
                      colorSectionsCtrPanel.IsVisible = true;
                      localization_design.SectionDisplaySize = (localization_design.PageWidth, localization_design.ColorSectionHeight);

                      break;
              }
          }

          private void SettingsPanel_OnSectionOrientation(object sender, int e)
          {
               PanelOrientationHeader orientationHeader = new PanelOrientationHeader();

              switch (e)
              {
                  case 0:
                      orientationHeader.PanelOrientationCtr(0, -75, 20, 180, localization_design.PageWidth, localization_design.PageHeight);
                      break;
                  case 1:
                      orientationHeader.PanelOrientationCtr(1, -110, 21, 270, localization_design.PageWidth, localization_design.PageHeight);
                      break;
                  case 2:
                      orientationHeader.PanelOrientationCtr(2, -90, 25, 90, localization_design.PageWidth, localization_design.PageHeight);
                      break;
                  default:
                      // default include 3
                      orientationHeader.PanelOrientationCtr(3, -80, 27, 0, localization_design.PageWidth, localization_design.PageHeight);
                     break;
              }

              GraphicsView_HandlerChanged(gdc, default);
              gdc.InvalidateCanvas();
          }

          private void SettingsPanel_OnSectionReset(object sender, EventArgs e)
          {
              THREAD_CYCLE.fontSize_int = THREAD_CYCLE.FontSize = 10;
              localization_design.SetPixelSize();
              THREAD_CYCLE.SectionLocationChangeEvent?.Invoke();
              THREAD_CYCLE.ensureUndoMap();
              localization_design.InitialiseValuesOrReset();

              localization_design.LocalizationHightLight = localization_design.PanelOrientation switch
              {
                  0 => new Rect(0, 0, 20, localization_design.PageHeight - 40),
                  1 => new Rect(localization_design.PageWidth - 20, 0, 20, localization_design.PageHeight - 40),
                  2 => new Rect(0, 0, localization_design.PageWidth, 20),
                  3 => new Rect(0, localization_design.PageHeight - 60, localization_design.PageWidth, 20),
                  _ => new Rect(0, 0, localization_design.PageWidth, 20)
              };

              sliders_and_statements.LabelFontSize.Text = THREAD_CYCLE.fontSize_int.ToString();
              sliders_and_statements.LabelGridSize.Text = localization_design.PixelSizeReal.ToString();
              

              colorSectionsCtrPanel.IsVisible = false;
          }
    }
}
