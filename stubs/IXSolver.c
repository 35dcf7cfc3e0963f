/* Stand-in for the IXSolver engine (a plain stand-in, not the real solver): reads a solver file,
   runs position_steps steps of position analysis, then a unit mass on a spring with damping,
   on a thread of its own, and writes the result file beside the solver file. */
#define _GNU_SOURCE
#include <locale.h>
#include <math.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

typedef struct
{
	double time, stepSize;
	int iteration, nrFail, intFail, step, totalStep, progress;
} IXS_Status;

enum { RUNNING, PAUSED, FINISHED, STOPPED, FAILED };

typedef struct
{
	pthread_mutex_t lock;
	pthread_cond_t changed;
	pthread_t thread;
	int started, state;
	IXS_Status status;
	double value[6];
	const char *phase;
	char message[512], shown[512], resultFile[4096];
} Control;

static const char *names[6] = { "end_time", "step_size", "position_steps", "stiffness", "damping", "x0" };

/* Waits while the run is paused; returns 0 once it is stopped. */
static int go_on(Control *c)
{
	pthread_mutex_lock(&c->lock);
	while (c->state == PAUSED)
		pthread_cond_wait(&c->changed, &c->lock);
	int on = c->state == RUNNING;
	pthread_mutex_unlock(&c->lock);
	return on;
}

static void *run(void *arg)
{
	Control *c = arg;
	uselocale(newlocale(LC_ALL_MASK, "C", 0));
	FILE *out = fopen(c->resultFile, "w");
	if (out == NULL)
	{
		pthread_mutex_lock(&c->lock);
		c->state = FAILED;
		snprintf(c->message, sizeof c->message, "Cannot write %s", c->resultFile);
		pthread_mutex_unlock(&c->lock);
		return NULL;
	}
	fprintf(out, "Time\tDisplacement\tVelocity\n");
	fflush(out);
	double endTime = c->value[0], dt = c->value[1], x = c->value[5], v = 0;
	int n = (int)ceil(endTime / dt - 1e-9);
	for (int i = 1; i <= c->status.totalStep && go_on(c); i++)
	{
		pthread_mutex_lock(&c->lock);
		c->status.step = i;
		pthread_mutex_unlock(&c->lock);
		usleep(5000);
	}
	pthread_mutex_lock(&c->lock);
	c->phase = "Dynamic analysis";
	if (c->state == RUNNING)
		strcpy(c->message, c->phase);
	pthread_mutex_unlock(&c->lock);
	for (int i = 1; i <= n && go_on(c); i++)
	{
		double t = i < n ? i * dt : endTime;
		v += dt * (-c->value[3] * x - c->value[4] * v);
		x += dt * v;
		fprintf(out, "%.9g\t%.9g\t%.9g\n", t, x, v);
		fflush(out);
		pthread_mutex_lock(&c->lock);
		c->status.time = t;
		c->status.iteration = i;
		c->status.progress = (int)(100 * t / endTime);
		pthread_mutex_unlock(&c->lock);
		usleep(5000);
	}
	fclose(out);
	pthread_mutex_lock(&c->lock);
	if (c->state <= PAUSED)
	{
		c->state = FINISHED;
		snprintf(c->message, sizeof c->message, "Finished at t=%g", c->status.time);
	}
	pthread_mutex_unlock(&c->lock);
	return NULL;
}

void *IXS_Create(const char *solverFile)
{
	Control *c = calloc(1, sizeof *c);
	pthread_mutex_init(&c->lock, NULL);
	pthread_cond_init(&c->changed, NULL);
	locale_t cLocale = newlocale(LC_ALL_MASK, "C", 0), old = uselocale(cLocale);
	char cwd[2048] = "";
	if (solverFile[0] != '/' && getcwd(cwd, sizeof cwd) != NULL)
		strcat(cwd, "/");
	snprintf(c->resultFile, sizeof c->resultFile, "%s%s", cwd, solverFile);
	char *dot = strrchr(c->resultFile, '.');
	strcpy(dot != NULL && strchr(dot, '/') == NULL ? dot : c->resultFile + strlen(c->resultFile), ".out");
	FILE *in = fopen(solverFile, "r");
	char name[64];
	double value;
	while (in != NULL && fscanf(in, "%63s %lf", name, &value) == 2)
		for (int i = 0; i < 6; i++)
			if (strcmp(name, names[i]) == 0)
				c->value[i] = value;
	uselocale(old);
	freelocale(cLocale);
	c->state = FAILED;
	if (in == NULL)
		snprintf(c->message, sizeof c->message, "Cannot read %s", solverFile);
	else if (c->value[0] <= 0 || c->value[1] <= 0)
		snprintf(c->message, sizeof c->message, "%s is missing or not positive", names[c->value[0] <= 0 ? 0 : 1]);
	else
	{
		c->state = RUNNING;
		c->phase = "Position analysis";
		strcpy(c->message, c->phase);
		c->status.stepSize = c->value[1];
		c->status.totalStep = (int)c->value[2];
		c->started = pthread_create(&c->thread, NULL, run, c) == 0;
	}
	if (in != NULL)
		fclose(in);
	return c;
}

int IXS_GetStatus(void *control, IXS_Status *status)
{
	Control *c = control;
	pthread_mutex_lock(&c->lock);
	*status = c->status;
	int state = c->state;
	pthread_mutex_unlock(&c->lock);
	return state;
}

const char *IXS_GetMessage(void *control)
{
	Control *c = control;
	pthread_mutex_lock(&c->lock);
	strcpy(c->shown, c->message);
	pthread_mutex_unlock(&c->lock);
	return c->shown;
}

const char *IXS_GetResultFile(void *control)
{
	return ((Control *)control)->resultFile;
}

/* Moves the run from state `from` (or any live state when from is -1) to state `to`. */
static void change(Control *c, int from, int to, const char *what)
{
	pthread_mutex_lock(&c->lock);
	if (c->state == from || (from < 0 && c->state <= PAUSED))
	{
		c->state = to;
		if (what != NULL)
			snprintf(c->message, sizeof c->message, "%s at t=%g", what, c->status.time);
		else
			strcpy(c->message, c->phase);
		pthread_cond_broadcast(&c->changed);
	}
	pthread_mutex_unlock(&c->lock);
}

void IXS_Pause(void *control)
{
	change(control, RUNNING, PAUSED, "Paused");
}

void IXS_Resume(void *control)
{
	change(control, PAUSED, RUNNING, NULL);
}

void IXS_Stop(void *control)
{
	change(control, -1, STOPPED, "Stopped");
}

void IXS_Destroy(void *control)
{
	Control *c = control;
	IXS_Stop(c);
	if (c->started)
		pthread_join(c->thread, NULL);
	free(c);
}
