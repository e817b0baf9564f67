namespace Quabevel.GUI
{
   using System;
   using System.Collections.Generic;
   using System.Windows.Forms;
   using System.Drawing;
   using System.ComponentModel;
   using System.Threading;

   /// <summary>Provides a progress dialog for measuring the progress of complex, long-running tasks.</summary>
   /// <remarks>
   ///   This dialog is used to invoke as many long-running methods as desired in sequence. The progress
   ///   bar and a text descriptor are updated as progress is made and guesses of the amount of work to be
   ///   done in each method are made. Cancelling any step cancels the rest of the steps.
   /// </remarks>
   public partial class BackgroundProgressForm: Form
   {
      /// <summary>
      /// Null when built without a key; progress is then never written, though AddStep still passes
      /// null to ReadProgress.
      /// </summary>
      string registry;
      /// <summary>
      /// Stays null until the last step finishes or a step fails with an Exception; closing is
      /// refused only while a step runs.
      /// </summary>
      public object Result;
      /// <summary>Initializes a new instance of the <see cref="BackgroundProgressForm"/> class.</summary>
      /// <param name="registryKey">The path to write the last measured progress of each step to.</param>
      /// <param name="description">The very small header description to describe overall what this load is
      /// doing.</param>
      public BackgroundProgressForm(string registryKey, string description) {
         InitializeComponent();

         registry = registryKey;
         progressDescription.Text = description;

         // Steps run in the order added; a step's index is also its slot in the saved timings.
         pw_steps = new List<ProgressStep>();

         prg_SingleProgress.Value = 0;

         prg_OverallProgress.Value = 0;
         progressDescription.Select(0, 0);
      }

      /// <summary>Initializes a new instance of the <see cref="BackgroundProgressForm"/> class.</summary>
      /// <param name="description">The very small header description to describe overall what this load is
      /// doing.</param>
      public BackgroundProgressForm(string description):this(null, description){}

      private partial class ProgressStep
      {
         public DoWorkEventHandler Handler;
         public object Argument;
         public string Description;
         public double EstimatedDuration;
         public double Duration;
         public object Output;
         public double ElapsedSeconds;

         /// <summary>The handler receives {form, duration, args} as its argument.</summary>
         public ProgressStep(BackgroundProgressForm form, DoWorkEventHandler handler, object args,
               string description, double duration, double guess) {
            Handler = handler;
            Argument = new object[] { form, duration, args };
            Description = description;
            Duration = duration;
            EstimatedDuration = guess;
         }
      }

      List<ProgressStep> pw_steps;
      int pw_doneSteps;
      DateTime pw_started;
      double pw_actualLength;

      /// <summary>AddStep an operation and description along with a rough guess of how long the operation takes</summary>
      /// <param name="method">The <see cref="DoWorkEventHandler"/> to invoke in the background</param>
      /// <param name="args">object the <see cref="DoWorkEventHandler"/> method will receive</param>
      public void AddStep(DoWorkEventHandler method, object args, string description, double guess) {

         // Zero or negative guesses are refused because the overall bar divides by the sum of
         // elapsed and guessed time.
         if (guess <= 0) {
            throw new ArgumentException("Guess value must be greater than zero seconds");
         }

         // The saved duration for this index comes from the last run, so reordering steps mixes up
         // the stored timings.
         pw_steps.Add(new ProgressStep(this, method, args, description,
            ProgressRegistry.ReadProgress(registry, pw_steps.Count), guess));

         // One step needs only the step bar, so the window is cut just below it; more steps keep
         // the overall bar too.
         if (pw_steps.Count == 1) {
            Height = Height - ClientRectangle.Height
               + prg_SingleProgress.Location.Y
               + prg_SingleProgress.Height + 10;
            return;
         }

         Height = Height - ClientRectangle.Height
            + prg_OverallProgress.Location.Y
            + prg_OverallProgress.Height + 10;
      }

      public void AddStep(DoWorkEventHandler method, object args, string description
            ) {
         // With no guess given, a step is assumed to take ten seconds.
         AddStep(method, args, description, 10);
      }

      /// <summary>
      /// Gets the step result for the specified step.
      /// </summary>
      /// <param name="index">The index.</param>
      public object GetStepResult(int index) {
         return pw_steps[index].Output;
      }

      public new DialogResult ShowDialog() {
         // pw_Next indexes the first step, so showing an empty dialog would fail there instead.
         if (pw_steps.Count == 0) {
            throw new Exception("No steps have been added");
         }
         return base.ShowDialog();
      }

      //
      // EVENT HANDLERS
      //

      void pw_Shown(object sender, EventArgs e) {
         double total = 0;
         int estimates=0;

         foreach (ProgressStep step in pw_steps) {

            if (step.Duration > 0) {
               estimates++;
            }
            total += step.Duration;
         }

         // The total is shown only when every step has a saved duration, since a partial sum would
         // understate it.
         if (pw_steps.Count == estimates) {
            progressDescriptor.Text = String.Format("Last Estimated Total Time: {0}s", total);
         }

         pw_Next();
      }

      void pw_Cancel(object sender, FormClosingEventArgs e) {
         // Keeps the user from closing mid-job; once no step runs, the dialog may close, whatever
         // Result holds.
         if (worker.IsBusy) {
            e.Cancel = true;
         }
      }

      void pw_Next() {
         ProgressStep step = pw_steps[pw_doneSteps];

         pw_started = DateTime.Now;

         prg_SingleProgress.Value = 0;
         prg_StepProgress.Text =
            step.Duration == 0
            ? step.Description
            : String.Format("{0}: {1:0.0}s", step.Description, step.Duration);

         // The handler is attached only for this step and removed when it completes, so one worker
         // runs each step in turn.
         worker.DoWork += step.Handler;

         worker.RunWorkerAsync(step.Argument);
      }

      void pw_ReportProgress(object sender, ProgressChangedEventArgs e) {
         // Reported percentages over 100 are capped because ProgressBar throws on values above its
         // maximum.
         prg_SingleProgress.Value = Math.Min(e.ProgressPercentage, 100);
      }

      void pw_MethodDone(object sender, RunWorkerCompletedEventArgs e) {
         ProgressStep step = pw_steps[pw_doneSteps];

         // Detach before anything else so the next step's RunWorkerAsync does not also run this
         // handler.
         worker.DoWork -= step.Handler;

         step.ElapsedSeconds = (DateTime.Now - pw_started).TotalSeconds;

         // e.Result throws for a step that threw or was cancelled; a thrown exception becomes
         // the step's output, as if the step had returned it.
         step.Output = e.Error ?? (e.Cancelled ? null : e.Result);

         prg_SingleProgress.Value = 100;

         // Timings are saved even for a cancelled or failed step, since the write comes before
         // those checks.
         if(registry!=null)
         ProgressRegistry.WriteProgress(registry, pw_doneSteps,
            step.Duration, step.ElapsedSeconds);

         // Counted before the early exits, so GetStepResult holds output for every step run so
         // far.
         pw_doneSteps++;

         if (e.Cancelled) {
            DialogResult = DialogResult.Cancel;
            Close();
            return;
         }

         // A step signals failure by returning an Exception as its result; that result is exposed
         // through Result.
         if (step.Output is Exception) {
            DialogResult = DialogResult.Abort;
            Result = step.Output;
            Close();
            return;
         }

         if (pw_doneSteps == pw_steps.Count) {
            prg_OverallProgress.Value = 100;

            Refresh();
            // Pauses a quarter second so the full bar is visible before the dialog closes.
            Thread.Sleep(250);
            Result = e.Result;
            DialogResult = DialogResult.OK;
            Close();
            return;
         }

         pw_actualLength+=step.ElapsedSeconds;
         double guesses = 0;
         foreach (ProgressStep other in pw_steps) {
            // Only steps not yet run add to the remaining time, using saved duration if known,
            // else the guess.
            if (other.ElapsedSeconds == 0) {
               guesses += other.Duration > 0 ? other.Duration : other.EstimatedDuration;
            }
         }

         // Example: 6s done and 4s remaining gives 6/(6+4)*100 = 60.
         prg_OverallProgress.Value = (int)((pw_actualLength / (pw_actualLength + guesses)) * 100);

         pw_Next();
      }

      //
      // DISPOSE
      //

      protected override void Dispose(bool disposing)
      {
         if (disposing && components != null)
            components.Dispose();
         base.Dispose(disposing);
      }

      #region Windows Form Designer generated code

      private void InitializeComponent()
      {
         prg_SingleProgress = new ProgressBar();
         prg_OverallProgress = new ProgressBar();
         progressDescriptor = new Label();
         progressDescription = new TextBox();
         prg_StepProgress = new Label();
         worker = new BackgroundWorker();
         SuspendLayout();
         // 
         // prg_SingleProgress
         // 
         prg_SingleProgress.Location = new Point(12, 86);
         prg_SingleProgress.Name = ResourceStrings.GetString(885);
         prg_SingleProgress.Size = new Size(268, 23);
         prg_SingleProgress.TabIndex = 0;
         // 
         // prg_OverallProgress
         // 
         prg_OverallProgress.Location = new Point(12, 141);
         prg_OverallProgress.Name = ResourceStrings.GetString(2389);
         prg_OverallProgress.Size = new Size(268, 23);
         prg_OverallProgress.TabIndex = 1;
         // 
         // progressDescriptor
         // 
         progressDescriptor.AutoSize = true;
         progressDescriptor.Location = new Point(9, 125);
         progressDescriptor.Name = ResourceStrings.GetString(26);
         progressDescriptor.Size = new Size(31, 13);
         progressDescriptor.TabIndex = 2;
         progressDescriptor.Text = ResourceStrings.GetString(2402);
         // 
         // progressDescription
         // 
         progressDescription.Location =
            new Point(12, 12);
         progressDescription.Multiline = true;
         progressDescription.Name = ResourceStrings.GetString(2408);
         progressDescription.ReadOnly = true;
         progressDescription.Size = new Size(268, 48);
         progressDescription.TabIndex = 3;
         // 
         // prg_StepProgress
         // 
         prg_StepProgress.AutoSize = true;
         prg_StepProgress.Location = new Point(9, 70);
         prg_StepProgress.Name = ResourceStrings.GetString(10);
         prg_StepProgress.Size = new Size(29, 13);
         prg_StepProgress.TabIndex = 4;
         prg_StepProgress.Text = ResourceStrings.GetString(2417);
         // 
         // worker
         // 
         worker.WorkerReportsProgress = true;
         worker.ProgressChanged += new ProgressChangedEventHandler(pw_ReportProgress);
         worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(pw_MethodDone);
         // 
         // BackgroundProgressForm
         // 
         AutoScaleDimensions = new SizeF(6F, 13F);
         AutoScaleMode = AutoScaleMode.Font;
         BackColor = Color.GhostWhite;
         ClientSize = new Size(292, 178);
         Controls.Add(prg_StepProgress);
         Controls.Add(progressDescription);
         Controls.Add(progressDescriptor);
         Controls.Add(prg_OverallProgress);
         Controls.Add(prg_SingleProgress);
         FormBorderStyle = FormBorderStyle.FixedToolWindow;
         Name = ResourceStrings.GetString(2422);
         RightToLeftLayout = true;
         ShowInTaskbar = false;
         StartPosition = FormStartPosition.CenterParent;
         Shown += new EventHandler(pw_Shown);
         FormClosing += new FormClosingEventHandler(pw_Cancel);
         ResumeLayout(false);
         PerformLayout();

      }

      #endregion

      private IContainer components = null;
      private ProgressBar prg_SingleProgress;
      private ProgressBar prg_OverallProgress;
      private Label progressDescriptor;
      private TextBox progressDescription;
      private Label prg_StepProgress;
      private BackgroundWorker worker;
   }
}
