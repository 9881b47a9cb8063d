int other (void);
